/*
 * Shared format strings for dates, times and note numbers, plus Spanish status and concept labels
 * held in arrays.
 */
namespace CajaAdicional
{
    public static class Strings
    {
        public static string FormatValidDate = "yyyy-MM-dd";
        public static string FormatDate = "dd/MM/yyyy";
        /// <summary>
        /// HH gives a 24-hour hour while tt still appends the AM/PM designator, e.g. 14:05:00 PM.
        /// </summary>
        public static string FormatTime = "HH:mm:ss tt";
        public static string FormatTime2 = "h:mm tt";
        public static string AgendaTime = "HH:mm tt";
        /// <summary>
        /// Custom numeric format that pads to seven digits, e.g. 42 formats as 0000042.
        /// </summary>
        public static string FormatNote = "0000000";
        public static string[] InvoiceStatus = {
            "Pendiente", "Pagado", "Cancelado", "Reembolso", "Cotizacion", "Traspaso"
        };
        public static string[] ConseptoName = {
            "Cancelado", "Venta", "Gasto", "Por cobrar", "Reembolso"
        };
    }
}
