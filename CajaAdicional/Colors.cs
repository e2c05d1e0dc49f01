/*
 * Holds a shared palette of Xamarin.Forms colors. Each one is parsed from its hex string by
 * Color.FromHex when the type is initialized.
 */
using Xamarin.Forms;

namespace CajaAdicional
{
    public static class  Colors
    {
        /// <summary>
        /// These are writable public static fields, so assigning one changes the color every later
        /// reader gets.
        /// </summary>
        public static Color Main = Color.FromHex("#070924");
        public static Color Main2 = Color.FromHex("#191d26");
        public static Color Main3 = Color.FromHex("#0a0c2e");
        public static Color Red = Color.FromHex("#9b0e04");
        public static Color Green = Color.FromHex("#046528");
        public static Color Blue = Color.FromHex("#093b80");
        public static Color Gray = Color.FromHex("#e2e0e0");
        public static Color Yellow = Color.FromHex("#ffbb00");
        public static Color Backgroundgray = Color.FromHex("#74767a");
        public static Color Lightgray = Color.FromHex("#bebebe");
    }
}
