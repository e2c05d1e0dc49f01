/*
 * Gives one shared Xamarin.Forms color per field, each parsed from hex on type initialization. The
 * fields are writable, so reassigning one affects every later reader.
 */
using Xamarin.Forms;

namespace CajaAdicional
{
    public static class TableColors
    {
        public static Color Libre = Color.FromHex("#a6a6a6");
        public static Color Esperando = Color.FromHex("#c73233");
        public static Color Pedido = Color.FromHex("#008ecc");
        public static Color Preparado = Color.FromHex("#fecd3c");
        public static Color Pagado = Color.FromHex("#00ba62");
        public static Color Reservado = Color.FromHex("#854498");
    }
}
