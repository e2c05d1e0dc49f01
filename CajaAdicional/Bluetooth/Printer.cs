using System.Text;
using System.Threading.Tasks;

namespace CajaAdicional.Bluetooth
{
    /// <summary>
    /// ESC/POS commands written to the connected Bluetooth printer, Globals.droid_device. Text
    /// goes out in Latin-1, the printer's Western code page.
    /// </summary>
    public static class Printer
    {
        static readonly Encoding encoding = Encoding.GetEncoding("ISO-8859-1");

        static Task Write(params byte[] data)
        {
            return Globals.droid_device.Write(data);
        }

        /// <summary>Prints a row: a line feed ends the text unless it already ends with one.</summary>
        public static Task PrintText(string text)
        {
            return Write(encoding.GetBytes(text.EndsWith("\n") ? text : text + "\n"));
        }

        public static Task NewLine()
        {
            return Write(0x0A);
        }

        // ESC a n
        public static Task Alignment(TEXTALIGNMENT alignment)
        {
            return Write(0x1B, 0x61, (byte)alignment);
        }

        /// <summary>
        /// GS h sets the height in dots, GS w the module width, GS k prints the code. CODE128
        /// data starts with "{B", the code set of plain text.
        /// </summary>
        public static async Task CodeBar(string data, int height, int width, BARCODE type)
        {
            var code = encoding.GetBytes((type == BARCODE.CODE128 ? "{B" : "") + data);
            await Write(0x1D, 0x68, (byte)height);
            await Write(0x1D, 0x77, (byte)width);
            await Write(0x1D, 0x6B, (byte)type, (byte)code.Length);
            await Write(code);
        }
    }
}
