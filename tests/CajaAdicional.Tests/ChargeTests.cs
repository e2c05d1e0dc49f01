/*
 * Drives the sale screens end to end through a Session with a server. Each test logs in, fills the
 * cart by tapping category and item rows, and then goes through either the client search and
 * client form or the pay screen. Each then checks the labels shown, the alerts raised and what the
 * server stored. The helpers at the top find views by icon file, background colour or label text,
 * and press keypad buttons. Views are read and changed through s.Host.Run, and s.Host.WaitFor
 * waits for a state, given a description of what is awaited. Charge builds a cart totalling 35 and
 * opens the pay screen; the payment tests then settle it with Pay.
 */
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CajaAdicional.Models;
using CajaAdicional.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xunit;

namespace CajaAdicional.Tests
{
    public class ChargeTests
    {

        /// <summary>Taps the item's category unless the item is listed, then the item, and waits for the cart to grow and its total to follow.</summary>
        static async Task Add(Session s, MainPage main, int category, int id)
        {
            // Picks the one ListView bound to the given collection, so the category list and the
            // item list are told apart by their ItemsSource and not by their position.
            ListView List(object source) => Session.All<ListView>(main).Single(l => l.ItemsSource == source);
            await s.Host.WaitFor(() => main.CatItems.Count > 0, "the categories");
            // The category tap is skipped when the item is already listed, so the second item of
            // the same category (item 4 after item 1 in Charge) needs no second category tap.
            if (!await s.Host.Run(() => main.Items.Any(i => i.Id == id)))
                await s.TapRow(await s.Host.Run(() => List(main.CatItems)), await s.Host.Run(() => main.CatItems.Single(c => c.Id == category)));
            await s.Host.WaitFor(() => main.Items.Any(i => i.Id == id), "the items");
            // The cart count before the tap lets the wait below see the new line arrive.
            var count = await s.Host.Run(() => main.SellItems.Count);
            await s.TapRow(await s.Host.Run(() => List(main.Items)), await s.Host.Run(() => main.Items.Single(i => i.Id == id)));
            // Waiting also for CurrentTotal to equal Total() keeps the next step from reading a
            // total that lags behind the cart.
            await s.Host.WaitFor(() => main.SellItems.Count > count && main.CurrentTotal == main.Total(), "the cart line and its total");
        }

        /// <summary>One of the round buttons under the cart, by its icon.</summary>
        static PancakeView Round(MainPage main, string icon) => Session.All<PancakeView>(main)
            .Single(p => p.Content is Image i && i.Source is FileImageSource f && f.File == $"svg/svg_{icon}.svg");

        /// <summary>Presses keys on the pay screen's keypad.</summary>
        static Task Type(Session s, SelectPayPage pay, string keys) => s.Host.Run(() =>
        {
            foreach (var k in keys) Session.ButtonOf(pay, k.ToString()).SendClicked();
        });

        /// <summary>The pay screen's coloured buttons beside the keypad: delete, pending, accept.</summary>
        static PancakeView Key(SelectPayPage pay, string color) =>
            Session.All<PancakeView>(pay).Single(p => p.BackgroundColor == Color.FromHex(color) && p.GestureRecognizers.Count > 0);

        /// <summary>
        /// A payment-kind bar such as "Efectivo" or "Tarjeta", found as the only PancakeView
        /// holding a label with that text.
        /// </summary>
        static PancakeView Bar(SelectPayPage pay, string text) =>
            Session.All<PancakeView>(pay).Single(p => Session.All<Label>(p).Any(l => l.Text == text));

        /// <summary>Logs in, fills the cart with item 1 ($20) and item 4 ($15), and presses "Cobrar".</summary>
        static async Task<SelectPayPage> Charge(Session s, string code = "1234")
        {
            MainPage main;
            // Code 1234 reaches the sale screen through LoginToSale; any other code, such as 2222
            // in the pending-note theory, lands on the tables and opens the first one with "Ver".
            if (code == "1234") main = await s.LoginToSale();
            else
            {
                await s.Login(code);
                var tables = await s.Shows<TablesView>();
                await s.Host.WaitFor(() => Session.All<Button>(tables).Any(b => b.Text == "Ver"), "the tables");
                await s.Tap(await s.Host.Run(() => Session.All<Button>(tables).First(b => b.Text == "Ver")));
                main = await s.Shows<MainPage>();
            }
            await Add(s, main, 1, 1);
            await Add(s, main, 1, 4);
            await s.Tap(await s.Host.Run(() => Session.ButtonOf(main, "Cobrar")));
            return await s.Shows<SelectPayPage>();
        }

        /// <summary>
        /// Selects the payment kind, types the amount and presses the green accept key (#30D058).
        /// </summary>
        static async Task Pay(Session s, SelectPayPage pay, string bar, string keys)
        {
            await s.Tap(await s.Host.Run(() => Bar(pay, bar)));
            await Type(s, pay, keys);
            await s.Tap(await s.Host.Run(() => Key(pay, "#30D058")));
        }

        [Fact]
        public async Task TheSaleTakesAClientFoundAddedOrRemoved()
        {
            using var s = new Session().WithServer().Start();
            var main = await s.LoginToSale();

            await s.Tap(await s.Host.Run(() => Round(main, "user_search")));
            var search = await s.Shows<ClientSearchPage>();
            await s.Host.Run(() =>
            {
                var bar = Session.All<SearchBar>(search).Single();
                bar.Text = "roble";
                // Raises the search as the keyboard's search key would, after the text is set.
                bar.OnSearchButtonPressed();
            });
            var list = await s.Host.Run(() => Session.All<ListView>(search).Single());
            await s.Host.WaitFor(() => list.ItemsSource.Cast<Clients>().Any(), "the clients found");
            // Single also proves that "roble" matches exactly one client.
            var found = await s.Host.Run(() => list.ItemsSource.Cast<Clients>().Single());
            Assert.Equal("Restaurante El Roble", found.Name);
            await s.TapRow(list, found);
            await s.Shows<MainPage>();
            await s.Host.Run(() => Assert.Contains(Session.All<Label>(main), l => l.Text == "Restaurante El Roble"));
            await Add(s, main, 1, 1);
            // With this client on the sale, item 1 goes into the cart at 18, against the 20 it
            // costs in Charge's cart.
            await s.Host.Run(() => Assert.Equal(18m, main.SellItems.Single().Real_Price));

            await s.Tap(await s.Host.Run(() => Round(main, "user_add")));
            var info = await s.Shows<ClientInfoPage>();
            // Pressing Agregar on an empty form must raise the name-required alert.
            await s.Tap(await s.Host.Run(() => Session.ButtonOf(info, "Agregar")));
            await s.Host.WaitFor(() => s.Host.Alerts.Contains("Requerido: Debes colocar un nombre."), "the refusal");
            await s.Host.Run(() =>
            {
                var entries = Session.All<Entry>(info).ToList();
                // The name is typed in lower case and is stored below as "Maria gomez", so its
                // first letter is capitalised on saving.
                entries.Single(e => e.Placeholder == "Nombre").Text = "maria gomez";
                entries.Single(e => e.Placeholder == "Teléfono").Text = "3312345678";
                Session.All<Picker>(info).Single().SelectedIndex = 2;
                Session.ButtonOf(info, "Agregar").SendClicked();
            });
            await s.Shows<MainPage>();
            var stored = s.Stored(st => st.Clients.Single(c => c.Name == "Maria gomez"));
            // Picker index 2 comes back as TypePrice 2, and the new client, ID 4, becomes the
            // sale's client.
            Assert.Equal(("3312345678", 2, 4), (stored.Phone, stored.TypePrice, stored.ID));
            Assert.Contains("Confirmacion: ¿Deseas agregar este usuario?", s.Host.Alerts);
            await s.Host.Run(() => Assert.Equal(4, main.Client.ID));
            await s.Host.Run(() => Assert.Contains(Session.All<Label>(main), l => l.Text == "Maria gomez"));

            // Removing the client asks for confirmation and puts back the default client, ID 1,
            // shown as "Publico en General".
            await s.Tap(await s.Host.Run(() => Round(main, "user_del")));
            await s.Host.WaitFor(() => main.Client.ID == 1, "the default client");
            await s.Host.Run(() => Assert.Contains(Session.All<Label>(main), l => l.Text == "Publico en General"));
            Assert.Contains("Confirmación: ¿Está seguro que desea quitar este cliente de la venta?", s.Host.Alerts);
        }

        [Fact]
        public async Task ACoveredChargeIsSoldAndShowsItsNote()
        {
            using var s = new Session().WithServer().Start();
            var main = await s.LoginToSale();
            await s.Tap(await s.Host.Run(() => Session.ButtonOf(main, "Cobrar")));
            // An empty cart raises this alert instead of opening the pay screen.
            await s.Host.WaitFor(() => s.Host.Alerts.Contains("Carrito: No hay artículos agregados a la venta."), "the empty cart alert");
            await Add(s, main, 1, 1);
            await Add(s, main, 1, 4);

            await s.Tap(await s.Host.Run(() => Session.ButtonOf(main, "Cobrar")));
            var pay = await s.Shows<SelectPayPage>();
            // The total is 35, the 20 of item 1 plus the 15 of item 4.
            await s.Host.Run(() => Assert.Contains(Session.All<Label>(pay), l => l.Text == Session.Money(35)));
            var rows = await s.Host.Run(() => Session.All<ListView>(pay).Single());
            // A card payment of 5 adds one row, which is then removed through its Eliminar context
            // action, leaving no payments.
            await Pay(s, pay, "Tarjeta", "5");
            await s.Host.Run(() =>
            {
                var money = rows.ItemsSource.Cast<MoneyItem>().Single();
                var cell = Session.Row(rows, money);
                Assert.Contains(Session.All<Label>(cell.View), l => l.Text == "Tarjeta");
                Assert.Contains(Session.All<Label>(cell.View), l => l.Text == Session.Money(5));
                ((IMenuItemController)cell.ContextActions.Single(m => m.Text == "Eliminar")).Activate();
            });
            await s.Host.Run(() => Assert.Empty(rows.ItemsSource.Cast<MoneyItem>()));
            await Type(s, pay, "250");
            // The red key drops the last digit of 250, leaving 25, which accept adds as a payment.
            // The 15 in cash below then makes the 40 paid and the 5 change asserted on the note.
            await s.Tap(await s.Host.Run(() => Key(pay, "#FF3B30")));
            await s.Tap(await s.Host.Run(() => Key(pay, "#30D058")));
            await Pay(s, pay, "Efectivo", "15");

            var ok = await s.Shows<SellOkPage>();
            await s.Host.Run(() =>
            {
                var texts = Session.All<Label>(ok).Select(l => l.Text).ToList();
                // The success screen shows the note code, the total of 35, the 40 paid and the
                // change of 5.
                Assert.Contains("0000002", texts);
                Assert.Contains(Session.Money(35), texts);
                Assert.Contains(Session.Money(40), texts);
                Assert.Contains(Session.Money(5), texts);
            });
            var note = s.Stored(st => st.Invoices.Single(i => i.InvoiceCode == "0000002"));
            // Paid 1 marks the note settled, against 0 for the pending notes of the last test.
            Assert.Equal((1, 35m, 40m, 5m), (note.Paid, note.Total, note.Payed, note.Change));
            // The stored stock of item 1 must drop with the sale, here to 9.
            Assert.Equal(9m, s.Stored(st => st.Items.Single(i => i.Id == 1).Units));

            await s.Tap(await s.Host.Run(() => Session.ButtonOf(ok, "Nueva Venta")));
            var fresh = await s.Shows<MainPage>();
            // Nueva Venta builds a new sale page with an empty cart instead of returning to the
            // old one.
            Assert.NotSame(main, fresh);
            await s.Host.Run(() => Assert.Empty(fresh.SellItems));
        }

        [Fact]
        public async Task TheChangeIsWhatTheLastPaymentOvershootsAndEachKindIsOneEntry()
        {
            using var s = new Session().WithServer().Start();
            var pay = await Charge(s);
            // Cash 10, card 20 and cash 10 pay 40 on a total of 35. The two cash payments merge
            // into one entry of 20, and the change of 5 goes on that entry, whose last payment
            // overshot.
            await Pay(s, pay, "Efectivo", "10");
            await Pay(s, pay, "Tarjeta", "20");
            await Pay(s, pay, "Efectivo", "10");

            var ok = await s.Shows<SellOkPage>();
            await s.Host.Run(() => Assert.Contains(Session.All<Label>(ok), l => l.Text == Session.Money(5)));
            var note = s.Stored(st => st.Invoices.Last());
            Assert.Equal((40m, 5m), (note.Payed, note.Change));
            // The note keeps its payment entries as a JSON array in Moneys.
            var moneys = JsonConvert.DeserializeObject<MoneyItem[]>(note.Moneys);
            // Assert.Equal compares in order: the card entry first, then the merged cash entry
            // that carries the change.
            Assert.Equal(new[] { (PayType.CreditCard, 20m, 0m), (PayType.Money, 20m, 5m) }, moneys.Select(m => (m.Type, m.Total, m.Change)));
        }

        [Fact]
        public async Task OnADecimalCommaDeviceTheIncludedTaxAndATypedDecimalAmountAreRead()
        {
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // The culture is set as the default for threads, not only for this one, so the app's
            // threads started by the Session below read and write numbers with a decimal comma.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fr-FR");
            try
            {
                using var s = new Session().WithServer().Start();
                var pay = await Charge(s);
                // The amount is typed with a point, and it must still be read as 35.5 under the
                // comma culture.
                await Pay(s, pay, "Efectivo", "35.5");

                await s.Shows<SellOkPage>();
                var note = s.Stored(st => st.Invoices.Last());
                // 35 / 1.16 = 30.1724… gives a subtotal of 30.17, and 4.83 tax makes up the rest
                // of 35; the change is 35.5 − 35 = 0.5.
                Assert.Equal((30.17m, 4.83m, 35.5m, 0.5m), (note.SubTotal, note.Impuesto, note.Payed, note.Change)); // 16% included in 20 and 15
            }
            finally
            {
                // The default culture is process-wide, so it is put back even when an assertion
                // fails, before other tests run.
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("1234", "8", typeof(MainPage))]
        [InlineData("2222", "", typeof(TablesView))]
        public async Task APendingNoteIsUnpaidAndKeepsWhatWasTypedAsItsFirstPayment(string code, string keys, System.Type next)
        {
            using var s = new Session().WithServer().Start();
            var pay = await Charge(s, code);
            await Type(s, pay, keys);
            // The yellow key (#FFD507) saves the note as pending instead of accepting a payment.
            await s.Tap(await s.Host.Run(() => Key(pay, "#FFD507")));

            var ok = await s.Shows<SellOkPage>();
            var paid = keys == "" ? 0m : 8m;
            await s.Host.Run(() => Assert.Contains(Session.All<Label>(ok), l => l.Text == Session.Money(paid)));
            var note = s.Stored(st => st.Invoices.Last());
            // Paid 0 marks the note unpaid, Payed holds what was typed (8 or 0), and no change is
            // given.
            Assert.Equal((0, 35m, paid, 0m), (note.Paid, note.Total, note.Payed, note.Change));
            // A typed amount becomes the note's only abono; with nothing typed the note has none.
            Assert.Equal(paid == 0 ? new decimal[0] : new[] { paid }, s.Stored(st => st.Abonos.Where(a => a.InvoiceID == note.ID).Select(a => a.Total).ToArray()));
            Assert.Equal(9m, s.Stored(st => st.Items.Single(i => i.Id == 1).Units));

            await s.Tap(await s.Host.Run(() => Session.ButtonOf(ok, "Nueva Venta")));
            // The page after Nueva Venta depends on where the sale started, read from the
            // NavigationPage's current page.
            await s.Host.WaitFor(() => next.IsInstanceOfType(((NavigationPage)s.Host.App.MainPage).CurrentPage), next.Name);
        }
    }
}
