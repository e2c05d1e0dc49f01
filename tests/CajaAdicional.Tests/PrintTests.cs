using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CajaAdicional.Helpers;
using CajaAdicional.Models;
using CajaAdicional.Views;
using Xamarin.Forms;
using Xunit;

namespace CajaAdicional.Tests
{
    /// <summary>
    /// Each test drives the app through Session and reads from the file Paper opens what reached
    /// the printer at Address.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// Paper reads this printer's file, named after the address. The tests save it as
        /// Settings.PrinterUUID.
        /// </summary>
        const string Address = "00:11:22:33:44:55";

        /// <summary>The printer's paper as Latin-1 text, commands and all.</summary>
        static string Paper()
        {
            // The folder comes from CAJA_PRINTER_DIR. The file name is Address with each colon
            // turned into a dash.
            var file = Path.Combine(Environment.GetEnvironmentVariable("CAJA_PRINTER_DIR"), "00-11-22-33-44-55.bin");
            // No file means nothing was printed yet. The no-print tests compare against this empty
            // string.
            if (!File.Exists(file)) return "";
            // ReadWrite sharing lets the file be read while the printer side still holds it open
            // for writing.
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            // Latin-1 turns each byte into one char of the same value. Command and length bytes
            // therefore stay one char each, as the regexes and the barcode header expect.
            return Encoding.Latin1.GetString(copy.ToArray());
        }

        /// <summary>What the paper shows: the text without ESC a n, GS h n, GS w n and GS k m n.</summary>
        static string Printed(string paper) => Regex.Replace(paper, "\x1B..|\x1D[hw].|\x1Dk..", "", RegexOptions.Singleline);

        /// <summary>The paper as a roll lays it out: a line ends at LF or when it fills the paper's columns.</summary>
        static string Roll(string printed, int columns) =>
            string.Join("\n", printed.Split('\n').Select(row => Regex.Replace(row, $"(.{{{columns}}})(?=.)", "$1\n")));

        /// <summary>Rows that stand one after another on the roll, each a whole line.</summary>
        static string Rows(params string[] rows) => "\n" + string.Join("\n", rows) + "\n";

        /// <summary>Waits until the ticket with that code is out (its barcode, CODE128, is the last thing printed).</summary>
        static async Task<string> Ticket(Session session, string code)
        {
            // In GS k 73 n, n counts the three characters "{BN" plus the code. Note 0000001 gives
            // 10, and M1 gives 5.
            var barcode = "\x1Dk\x49" + (char)(code.Length + 3) + "{BN" + code;
            // The raw paper is searched because Printed strips GS k and its two bytes, removing
            // this header. The barcode is printed last, so once it shows, the whole ticket is
            // there.
            await session.Host.WaitFor(() => Paper().Contains(barcode), "the ticket " + code);
            // The paper is read again so the text returned holds everything up to the barcode.
            return Printed(Paper());
        }

        /// <summary>
        /// Run puts the activation on the UI thread. Single fails the test when no item matches, or
        /// more than one does.
        /// </summary>
        static Task Activate(Session session, Page page, Func<ToolbarItem, bool> which) =>
            session.Host.Run(() => ((IMenuItemController)page.ToolbarItems.Single(which)).Activate());

        /// <summary>
        /// The printer item is told apart by its icon file.
        /// </summary>
        static bool IsPrinterIcon(ToolbarItem t) => (t.IconImageSource as FileImageSource)?.File == "images/toolbar/toolbar_printer.png";

        static async Task<ListView> ListOf<T>(Session session, Page page, Func<T, bool> has)
        {
            ListView list = null;
            // The assignment inside the predicate keeps the list it found. The wait ends only once
            // some list has an item matching has. The type's name labels the wait.
            await session.Host.WaitFor(() => (list = Session.All<ListView>(page).FirstOrDefault(l => l.ItemsSource is IEnumerable<T> items && items.Any(has))) != null, typeof(T).Name);
            return list;
        }

        static async Task TapRow<T>(Session session, Page page, Func<T, bool> which)
        {
            var list = await ListOf(session, page, which);
            // Several rows may match; the first one is tapped.
            await session.TapRow(list, list.ItemsSource.Cast<T>().First(which));
        }

        /// <summary>On the sale screen: opens the category and taps the item, and waits for the cart line.</summary>
        static async Task AddItem(Session session, MainPage sale, string category, string item)
        {
            // The category is tapped only when its items are not listed yet: tapped again, its reply
            // would replace the list under the row about to be tapped.
            if (!await session.Host.Run(() => sale.Items.Any(i => i.Description == item)))
                await TapRow<Categorias>(session, sale, c => c.Name == category);
            await TapRow<Inventario>(session, sale, i => i.Description == item);
            // The catalogue row's order_id rises above zero once its item reaches the cart, so
            // this is the wait for the cart line.
            await ListOf<Inventario>(session, sale, i => i.Description == item && i.order_id > 0);
            // The shown total lags behind the line. Comparing it with Total() waits until it has
            // been recomputed.
            await session.Host.WaitFor(() => sale.CurrentTotal == sale.Total(), "the sale's total");
        }

        [Fact]
        public async Task ChoosingAPairedPrinterConnectsSavesItsAddressAndWidthAndTheNextStartReconnects()
        {
            using var session = new Session().WithServer().Start();
            var sale = await session.LoginToSale();
            await session.Menu(sale, "Impresoras");
            var printers = await session.Shows<PrintersPage>();

            await session.Tap(Session.ButtonOf(printers, "Buscar Impresoras"));
            var list = await ListOf<Plugin.Bluetooth.Abstractions.IBluetoothDevice>(session, printers, d => d.Address == Address);
            // Single: the list is expected to hold only the one paired device.
            await session.TapRow(list, list.ItemsSource.Cast<object>().Single());
            await session.Host.WaitFor(() => Settings.PrinterUUID == Address, "the saved printer");
            // Connecting writes one LF and nothing else, so the paper is exactly "\n".
            await session.Host.WaitFor(() => Paper() == "\n", "the new line");
            // The app asks before it connects, and the alert is recorded in Host.Alerts.
            Assert.Contains("Permiso de conexión: ¿Desea conectarse a este dispositivo?", session.Host.Alerts);

            // Index 1 of the width picker sets Printer80mm, as the assertion below checks.
            await session.Host.Run(() => Session.All<Picker>(printers).Single().SelectedIndex = 1);
            Assert.True(Settings.Printer80mm);

            // With the host gone and the device disconnected, the restart has only the saved
            // address to reconnect from.
            session.Host.Dispose();
            await Globals.droid_device.Disconnect();
            session.Start();
            await session.Host.Run(() => Assert.True(Globals.droid_device.Address == Address && Globals.droid_device.IsConnected));
        }

        [Fact]
        public async Task WithBluetoothOffTheSearchShowsThePagesAlertAndListsNothing()
        {
            using var session = new Session().WithServer().Start();
            var sale = await session.LoginToSale();
            await session.Menu(sale, "Impresoras");
            var printers = await session.Shows<PrintersPage>();
            // CrossBluetooth.Current is shared by every test. The finally turns it back on even
            // when an assertion fails.
            Plugin.Bluetooth.CrossBluetooth.Current.IsTurnedOn = false;
            try
            {
                await session.Tap(Session.ButtonOf(printers, "Buscar Impresoras"));
                await session.Host.WaitFor(() => session.Host.Alerts.Any(a => a.StartsWith("Atención: Las funciones de bluetooth están deshabilitadas")), "the alert");
                // The search stops at the alert, so the page's one list stays empty.
                await session.Host.Run(() => Assert.Empty(Session.All<ListView>(printers).Single().ItemsSource.Cast<object>()));
            }
            finally
            {
                Plugin.Bluetooth.CrossBluetooth.Current.IsTurnedOn = true;
            }
        }

        /// <summary>
        /// width pads the totals rows; columns wraps the roll and sizes the dash lines. Both are 32
        /// without Printer80mm; with it they are 45 and 48.
        /// </summary>
        [Theory]
        [InlineData(false, 32, 32)]
        [InlineData(true, 45, 48)]
        public async Task ImprimirNotaAfterASalePrintsTheTicketARowALine(bool printer80mm, int width, int columns)
        {
            // The settings are written before Start so the app starts with the printer and width
            // already saved.
            using var session = new Session().WithServer();
            Settings.PrinterUUID = Address;
            Settings.Printer80mm = printer80mm;
            session.Start();
            var sale = await session.LoginToSale();
            await AddItem(session, sale, "Bebidas", "Refresco Cola 600ml");
            await AddItem(session, sale, "Bebidas", "Jugo de Naranja");
            await session.Tap(Session.ButtonOf(sale, "Cobrar"));
            var pay = await session.Shows<SelectPayPage>();
            // Tapping 5 then 0 pays 50 against a total of 49, which leaves the change of 1 checked
            // below.
            await session.Tap(Session.ButtonOf(pay, "5"));
            await session.Tap(Session.ButtonOf(pay, "0"));
            // The tile is found only by its colour, #30D058.
            await session.Tap(Session.All<Xamarin.Forms.PancakeView.PancakeView>(pay).Single(p => p.BackgroundColor == Color.FromHex("#30D058")));
            var ok = await session.Shows<SellOkPage>();
            var code = await session.Host.Run(() => ok.Invoice.InvoiceCode);

            await session.Tap(Session.ButtonOf(ok, "Imprimir Nota"));
            // Roll breaks every row longer than columns. At 32, a 40-character row becomes 32 and
            // 8; a row of exactly 32 gets no extra break.
            var paper = Roll(await Ticket(session, code), columns);
            var line = new string('-', columns);
            Assert.StartsWith("Abarrotes La Esquina\nMaria Lopez\nRFC: XAXX010101000\nAv. Hidalgo 100, Centro\nJalisco\nZip: 44100 , Tel: 3330001111\n", paper);
            Assert.Contains($"\nNota: {code} [ORIGINAL]\nEmpleado: Ana Caja\n", paper);
            // \S+ takes whatever currency sign the culture puts before the amount.
            Assert.Matches($@"\nNombre: Publico en General\n{line}\nRefresco Cola 600ml\n1\.0 +\S+20\.00 +\S+20\.00\nJugo de Naranja\n1\.0 +\S+25\.00 +\S+25\.00\n{line}\n", paper);
            // Rows puts an LF on each side, so every row must be a whole line. The 20 with tax
            // included is 17.24 plus 2.76 I.V.A; the 25 has 4.00 added. So 17.24 + 25 = 42.24,
            // 2.76 + 4.00 = 6.76, the total is 49, and the change is 50 - 49 = 1.
            Assert.Contains(Rows(Total("SubTotal", 42.24m, width), Total("I.V.A", 6.76m, width), Total("Total", 49, width), Total("Cambio", 1, width),
                line, "Estado: Pagado", line, "Gracias por su compra"), paper);
        }

        /// <summary>
        /// A dash line of 32 columns, for the test that leaves the paper width unset.
        /// </summary>
        static readonly string Line = new string('-', 32);

        /// <summary>A totals row of PrintInvoice: the amount right-aligned on the paper's width.</summary>
        static string Total(string title, decimal amount, int width = 32)
        {
            // The current culture's currency format. With "Total" at width 32, a six-character
            // price pads the title to 26.
            var price = string.Format("{0:C}", amount);
            return title.PadRight(width - price.Length) + price;
        }

        /// <summary>Logs in and opens the seed's pending note 0000001 through "Pendientes".</summary>
        static async Task<NoteInfoPage> PendingNote(Session session)
        {
            var sale = await session.LoginToSale();
            await session.Menu(sale, "Pendientes");
            var notes = await session.Shows<NotesPendingsPage>();
            // 0000001 is the seed's pending note.
            await TapRow<Invoice>(session, notes, n => n.InvoiceCode == "0000001");
            return await session.Shows<NoteInfoPage>();
        }

        [Theory]
        [InlineData(false, 32, 32)]
        [InlineData(true, 45, 48)]
        public async Task APendingNotePrintsItsPaymentsInTheSavedPaperWidth(bool printer80mm, int width, int separator)
        {
            using var session = new Session().WithServer();
            Settings.PrinterUUID = Address;
            Settings.Printer80mm = printer80mm;
            session.Start();
            var note = await PendingNote(session);

            await Activate(session, note, IsPrinterIcon);
            // The note's barcode holds its code, 0000001, so the wait ends when this ticket is
            // out.
            var paper = Roll(await Ticket(session, "0000001"), separator);
            var line = new string('-', separator);
            Assert.Contains(Rows("Nota: 0000001 [ORIGINAL]", "Empleado: Ana Caja", line, "Nombre: Juan Perez", "RFC:  PEJJ800101XX0", line), paper);
            // Faltante 70 is Total 100 less Recibido 30. The one payment of 30 is listed under its
            // date in Strings.FormatDate.
            Assert.Contains(Rows(Total("Total", 100, width), line, Total("Recibido", 30, width), Total("Faltante", 70, width), line,
                Total(new DateTime(2024, 5, 1).ToString(Strings.FormatDate), 30, width), line, "Estado: Pendiente", line, " Entregar el viernes", line, "Gracias por su compra"), paper);
        }

        [Fact]
        public async Task WithNoPrinterChosenTheAppSaysSoAndPrintsNothing()
        {
            using var session = new Session().WithServer().Start();
            // No Settings.PrinterUUID is written before Start in this test.
            var note = await PendingNote(session);

            await Activate(session, note, IsPrinterIcon);
            await session.Host.WaitFor(() => session.Host.Alerts.Contains("Punto de Venta: No se ha establecido una impresora."), "the alert");
            // The file never appears; not even a connection's LF is printed.
            Assert.Equal("", Paper());
        }

        /// <summary>Logs in as the restaurant manager and gives the tables screen once the table is listed.</summary>
        static async Task<(TablesView, Tables)> TableCard(Session session, string name)
        {
            // 2222 logs in as the restaurant manager, whose first screen is the tables.
            await session.Login("2222");
            var tables = await session.Shows<TablesView>();
            Tables table = null;
            // Tables are found through the card buttons, whose BindingContext is the table.
            await session.Host.WaitFor(() => (table = Session.All<Button>(tables).Select(b => b.BindingContext).OfType<Tables>().FirstOrDefault(t => t.Name == name)) != null, name);
            return (tables, table);
        }

        /// <summary>
        /// Every button of a card shares the table as BindingContext; the text tells them apart.
        /// </summary>
        static Button CardButton(TablesView tables, Tables table, string text) =>
            Session.All<Button>(tables).Single(b => b.Text == text && b.BindingContext == table);

        [Fact]
        public async Task ThePrinterIconOnATablePrintsItsBill()
        {
            using var session = new Session().WithServer();
            Settings.PrinterUUID = Address;
            session.Start();
            var (tables, table) = await TableCard(session, "Mesa 1");
            await session.Tap(CardButton(tables, table, "Ver"));
            var sale = await session.Shows<MainPage>();
            await AddItem(session, sale, "Bebidas", "Refresco Cola 600ml");
            await AddItem(session, sale, "Bebidas", "Jugo de Naranja");
            Assert.Equal(49m, sale.CurrentTotal); // 20 with its tax included, 25 and 16% added
            await TapRow<Categorias>(session, sale, c => c.Name == "Granel");
            await TapRow<Inventario>(session, sale, i => i.Description == "Queso Oaxaca");
            var scale = await session.Shows<Popups.BasculaDialogPage>();
            await session.Host.Run(() => Session.All<Entry>(scale).Single().Text = "0.350");
            await session.Tap(Session.ButtonOf(scale, "Agregar"));
            await session.Host.WaitFor(() => sale.CurrentTotal == 112m, "the weighed line in the total"); // 0.350 kg at 180

            await Activate(session, sale, IsPrinterIcon);
            // The table's note code is M1. Printer80mm is not set here, so the roll is read at 32
            // columns.
            var paper = Roll(await Ticket(session, "M1"), 32);
            Assert.Contains(Rows("Nota: M1 [ORIGINAL]", "Empleado: Roberto Gerente"), paper);
            Assert.Matches(@"\nRefresco Cola 600ml\n1\.0 +\S+20\.00 +\S+20\.00\n", paper);
            Assert.Matches(@"\nQueso Oaxaca\n350(\.0+)?g +\S+180\.00 +\S+63\.00\n", paper); // the weight in grams
            // I.V.A stays 6.76 because the weighed cheese adds no tax. Total 112 is 49 + 63;
            // nothing is received, so all 112 is missing.
            Assert.Contains(Rows(Total("I.V.A", 6.76m), Total("Total", 112), Line, Total("Recibido", 0), Total("Faltante", 112), Line, "Estado: Pendiente"), paper);
            // The confirmation comes before printing; it is only checked once the ticket is out.
            Assert.Contains("Confirmar: ¿Esta seguro que desea imprimir la nota de esta mesa?", session.Host.Alerts);
        }

        [Fact]
        public async Task PrintOnAFreeTableCardAsksNothingAndPrintsNothing()
        {
            using var session = new Session().WithServer();
            Settings.PrinterUUID = Address;
            session.Start();
            var (tables, table) = await TableCard(session, "Mesa 2");

            // Mesa 2's Print button neither asks nor prints.
            await session.Tap(CardButton(tables, table, "Print"));
            Assert.Empty(session.Host.Alerts);
            Assert.Equal("", Paper());
        }
    }
}
