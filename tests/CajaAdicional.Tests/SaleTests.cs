/*
 * Drives the counter sale on MainPage: category and catalogue lists, the cart, and the dialogs for
 * groups, combos, weighed items, the scanner, line options, annotations and clearing. Lists are
 * told apart by ItemsSource being the page's own CatItems, Items or SellItems collection. Round
 * buttons are picked by position among the PancakeViews that carry a gesture recognizer. Since the
 * screen updates a moment after each server reply, checks wait for the shown state and then
 * compare rows, the total label and the server's stored data. Add, Open, AddCombo, PickClient and
 * Annotate chain the taps the tests repeat.
 */
using System.Linq;
using System.Threading.Tasks;
using CajaAdicional.Models;
using CajaAdicional.Popups;
using CajaAdicional.Templates;
using CajaAdicional.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xunit;

namespace CajaAdicional.Tests
{
    /// <summary>The counter sale on MainPage: catalogue, cart and its dialogs.</summary>
    public class SaleTests
    {
        [Fact]
        public async Task BrowsingShowsColouredCategoriesTheirItemsPageByPageAndGoesBack()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            // The stored catalogue has three categories.
            await session.Host.WaitFor(() => page.CatItems.Count == 3, "the categories");
            // The category row's view is the PancakeView tile, whose colour comes from the
            // category.
            var tile = await session.Host.Run(() => (PancakeView)Session.Row(Categories(page), page.CatItems[0]).View);
            Assert.Equal(Color.FromHex("#1E88E5"), tile.BackgroundColor);
            Assert.Equal("Bebidas", Session.All<Label>(tile).Single().Text);

            await Open(session, page, "Bebidas");
            // The first request brings exactly one server page of items.
            Assert.Equal(PosServer.Server.PageSize, page.Items.Count);
            // A catalogue row shows name, stock and price.
            Assert.Equal(new[] { "Refresco Cola 600ml", "10", Session.Money(20) }, await Texts(session, Catalogue(page), page.Items[0]));
            // The last row comes on screen: the next page is asked for and appended.
            await session.Host.Run(() => ((IListViewController)Catalogue(page)).SendCellAppearing(Session.Row(Catalogue(page), page.Items.Last())));
            await session.Host.WaitFor(() => page.Items.Count == 25, "the second page");
            // Twenty-five distinct Ids show the second page was appended, not repeated.
            Assert.Equal(25, page.Items.Select(i => i.Id).Distinct().Count());

            await session.Tap(Session.ButtonOf(page, "Regresar"));
            // "Regresar" shows the categories again and hides the catalogue.
            Assert.True(await session.Host.Run(() => Categories(page).IsVisible && !ItemsShown(page)));
            await Open(session, page, "Comidas");
            // The "Recargar" toolbar command also returns to the category list.
            await session.Host.Run(() => page.ToolbarItems.Single(t => t.Text == "Recargar").Command.Execute(null));
            await session.Host.WaitFor(() => Categories(page).IsVisible && !ItemsShown(page), "the categories again");
        }

        [Fact]
        public async Task AUnitItemGoesOnOneLineUntilTheCartHoldsItsStock()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            await Open(session, page, "Bebidas");
            await Add(session, page, "Refresco Cola 600ml");
            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the line");
            // The shown stock drops from 10 to 9 as the unit goes into the cart.
            Assert.Equal("9", (await Texts(session, Catalogue(page), page.Items[0]))[1]);
            await session.ContextAction(Cart(page), page.SellItems[0], "Eliminar");
            Assert.Equal("10", (await Texts(session, Catalogue(page), page.Items[0]))[1]); // the removed line's units are back
            // Each add must raise the units of the one line. A second line would make
            // SingleOrDefault throw.
            for (int n = 1; n <= 10; n++)
            {
                await Add(session, page, "Refresco Cola 600ml");
                await session.Host.WaitFor(() => page.SellItems.SingleOrDefault()?.Units == n, n + " units on one line");
            }
            Assert.Equal("0", (await Texts(session, Catalogue(page), page.Items[0]))[1]);

            // Opened again, the list shows the server's stock; the cart already holds all of it.
            await session.Tap(Session.ButtonOf(page, "Regresar"));
            await Open(session, page, "Bebidas");
            Assert.Equal("10", (await Texts(session, Catalogue(page), page.Items[0]))[1]);
            // With all 10 units in the cart, another add is refused with the sold-out strip.
            await Add(session, page, "Refresco Cola 600ml");
            await ShowsSoldOut(session, page);
            Assert.Equal(10, page.SellItems.Single().Units);
            // Cart row columns: name, extras (empty here), units and amount, 10 × 20 = 200.
            Assert.Equal(new[] { "Refresco Cola 600ml", "", "10", Session.Money(200) }, await Texts(session, Cart(page), page.SellItems[0]));
            await ShowsTotal(session, page, Session.Money(200));

            await session.ContextAction(Cart(page), page.SellItems[0], "Eliminar");
            await Add(session, page, "Refresco Cola 600ml");
            // Once the line is removed, the item can be taken again from 1.
            await session.Host.WaitFor(() => page.SellItems.SingleOrDefault()?.Units == 1, "the item taken again");
        }

        [Theory]
        [InlineData("Roble", "Refresco Cola 600ml", 18, 18)] // Precio 2
        [InlineData("Juan", "Jugo de Naranja", 25, 29)]      // Precio 3 is 0: the base price, plus its added tax
        public async Task TheClientsPriceTierPricesTheItem(string client, string item, decimal price, decimal total)
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            await PickClient(session, page, client);
            await Open(session, page, "Bebidas");
            // The price is the last label of the catalogue row.
            Assert.Equal(Session.Money(price), (await Texts(session, Catalogue(page), page.Items.Single(i => i.Description == item))).Last());

            await Add(session, page, item);
            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the line");
            Assert.Equal(price, page.SellItems[0].Price);
            await ShowsTotal(session, page, Session.Money(total));
        }

        [Fact]
        public async Task AGroupAddsTheTappedVariant()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            await Open(session, page, "Comidas");
            await Add(session, page, "Tacos al Gusto");
            var group = await session.Shows<ItemGroupSelectPage>();
            // Tapping a variant adds it at once.
            await TapVariant(session, group, "Asada");

            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the line");
            // The line is named "group - variant".
            Assert.Equal(new[] { "Tacos al Gusto - Asada", "", "1", Session.Money(18) }, await Texts(session, Cart(page), page.SellItems[0]));
            await ShowsTotal(session, page, Session.Money(18));
            // The group page stays open, with a confirmation label, until "Cerrar".
            Assert.Contains(await session.Host.Run(() => Session.All<Label>(group).Select(l => l.Text).ToList()), t => t == "Se ha agregado el articulo");
            await session.Tap(Session.ButtonOf(group, "Cerrar"));
            await session.Shows<MainPage>();
        }

        [Fact]
        public async Task AGroupOpenedAgainTakesTheUnitsOfAVariantThatAreLeft()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            await Open(session, page, "Comidas");
            await Add(session, page, "Tacos al Gusto");
            var group = await session.Shows<ItemGroupSelectPage>();
            await TapVariant(session, group, "Bistec"); // stock 3
            await session.Host.WaitFor(() => page.SellItems.SingleOrDefault()?.Units == 1, "one Bistec");
            await session.Tap(Session.ButtonOf(group, "Cerrar"));
            await session.Shows<MainPage>();

            await Add(session, page, "Tacos al Gusto");
            group = await session.Shows<ItemGroupSelectPage>();
            var variants = Session.All<ListView>(group).Single();
            // The variant row's first label shows the units left: 3 − 1 in the cart = 2.
            Assert.Equal("2", (await Texts(session, variants, variants.ItemsSource.Cast<Inventario>().Single(v => v.Description == "Bistec")))[0]);
            for (int n = 2; n <= 3; n++)
            {
                await TapVariant(session, group, "Bistec");
                await session.Host.WaitFor(() => page.SellItems.SingleOrDefault()?.Units == n, n + " Bistec");
            }
            // A fourth tap exceeds Bistec's stock of 3 and shows the sold-out strip.
            await TapVariant(session, group, "Bistec");
            await ShowsSoldOut(session, page);
            Assert.Equal(3, page.SellItems.Single().Units);
            await session.Tap(Session.ButtonOf(group, "Cerrar"));
            await session.Shows<MainPage>();
        }

        [Fact]
        public async Task AComboAsksForItsPicksAndAddsOneLineWithTheExtrasInItsPrice()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            await Open(session, page, "Comidas");
            await Add(session, page, "Paquete Desayuno");
            var combo = await session.Shows<ItemComboSelectPage>();
            var steps = await session.Host.Run(() => Session.All<ComboTemplate>(combo).ToList());
            // "Siguiente" with nothing picked raises the "Requerido" alert, and the first step
            // stays visible.
            await session.Tap(Session.ButtonOf(steps[0], "Siguiente"));
            await session.Host.WaitFor(() => session.Host.Alerts.Contains("Requerido: Debes seleccionar una opcion para continuar."), "the pick asked for");
            Assert.True(steps[0].IsVisible);

            await AddCombo(session, page, "Jugo Verde", "Pan Dulce", "Tocino");
            // Each pick is listed in the extras column, prefixed with "᛫" and ending in a newline.
            Assert.Equal(new[] { "Paquete Desayuno", "᛫ Jugo Verde\n᛫ Pan Dulce\n᛫ Tocino\n", "1", Session.Money(120) }, await Texts(session, Cart(page), page.SellItems.Single()));
            await ShowsTotal(session, page, Session.Money(120));
        }

        [Fact]
        public async Task AWeighedItemAddsItsQuantityAndOnlyAddedTaxRaisesTheTotal()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            await Open(session, page, "Bebidas");
            await Add(session, page, "Refresco Cola 600ml"); // 16% included
            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the first line");
            await Add(session, page, "Jugo de Naranja");     // 16% added
            await session.Host.WaitFor(() => page.SellItems.Count == 2, "the second line");
            await session.Tap(Session.ButtonOf(page, "Regresar"));
            await Open(session, page, "Granel");
            await Add(session, page, "Queso Oaxaca");
            var scale = await session.Shows<BasculaDialogPage>();
            // The weight is typed as text with three decimals.
            await session.Host.Run(() => Session.All<Entry>(scale).Single().Text = "0.350");
            await session.Tap(Session.ButtonOf(scale, "Agregar"));

            await session.Host.WaitFor(() => page.SellItems.Count == 3, "the weighed line");
            // The units column shows the weight with "kg".
            Assert.Equal(new[] { "Queso Oaxaca", "", "0.350kg", Session.Money(63) }, await Texts(session, Cart(page), page.SellItems[2]));
            // Cola's 20 already includes its tax, the juice's 25 becomes 29 with its added 16%,
            // and the cheese is 63: 20 + 29 + 63 = 112.
            await ShowsTotal(session, page, Session.Money(20 + 29 + 63));
        }

        [Fact]
        public async Task AScannedCodeAddsItsItemAndAnUnknownOneShowsTheServersAlert()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            // The scanner's toolbar item has no text and is found by the file name of its icon.
            await session.Host.Run(() => page.ToolbarItems.Single(t => ((FileImageSource)t.IconImageSource)?.File.Contains("camera") == true).Command.Execute(null));
            var camera = Session.All<ZXing.Net.Mobile.Forms.ZXingScannerView>(await session.Shows<ScannerPage>()).Single();

            // The camera keeps seeing the code held in front of it.
            var cola = Picture("7501000000011");
            // The WaitFor predicate shows the picture again on every check until the line appears.
            await session.Host.WaitFor(() => { camera.ShowPicture(cola, 400, 100); return page.SellItems.Count == 1; }, "the scanned line");
            Assert.Equal("Refresco Cola 600ml", page.SellItems[0].Description);
            await ShowsTotal(session, page, Session.Money(20));
            var unknown = Picture("999");
            // Code 999 is unknown, so the server's alert is the only effect.
            await session.Host.WaitFor(() => { camera.ShowPicture(unknown, 400, 100); return session.Host.Alerts.Contains("Aviso: Artículo con código 999 no encontrado."); }, "the alert");
            Assert.Single(page.SellItems);
            Assert.Empty(session.Host.Loop.Errors); // the vibration, which this platform lacks, is skipped

            await session.Tap(Session.ButtonOf(await session.Front(), "Regresar")); // left within a second of the read
            await session.Shows<MainPage>();
            // 1500 ms is more than the second after the read, so a delayed restart of scanning
            // would already have happened.
            await Task.Delay(1500);
            Assert.False(await session.Host.Run(() => camera.IsScanning));
        }

        [Fact]
        public async Task ALineTakesUnitsAnAnnotationAVariableExtraAndIsRemoved()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            await Open(session, page, "Bebidas");
            await Add(session, page, "Refresco Cola 600ml");
            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the line");
            var cola = page.SellItems[0];

            await session.TapRow(Cart(page), cola);
            await session.Tap(Session.ButtonOf(await session.Shows<ItemOptionsDialog>(), "Cantidad"));
            var units = await session.Shows<ItemUnitsDialog>();
            // From 1 unit, +, + and − give 2, 3, 2: two units at 20 = 40.
            foreach (var sign in new[] { "+", "+", "-" }) await session.Tap(Session.ButtonOf(units, sign));
            Assert.Equal(new[] { "Refresco Cola 600ml", "", "2", Session.Money(40) }, await Texts(session, Cart(page), cola));
            await ShowsTotal(session, page, Session.Money(40));
            await session.Host.Run(() => PopupNavigation.Instance.PopAsync()); // a tap beside the dialog closes it

            await session.TapRow(Cart(page), cola);
            await session.Tap(Session.ButtonOf(await session.Shows<ItemOptionsDialog>(), "Anotacion"));
            var note = await session.Shows<ItemAnotationDialog>();
            await session.Host.Run(() => Session.All<Editor>(note).Single().Text = "sin hielo");
            await session.Tap(Session.ButtonOf(note, "Cerrar"));
            // The text typed in the dialog is stored on the line's Nota once it closes.
            Assert.Equal("sin hielo", cola.Nota);

            await session.Tap(Session.ButtonOf(page, "Regresar"));
            await Open(session, page, "Comidas");
            await Add(session, page, "Paquete Desayuno");
            // The combo is added with a single pick.
            await AddCombo(session, page, "Cafe Americano");
            var combo = page.SellItems[1];
            await session.TapRow(Cart(page), combo);
            // A combo line opens ItemMenuDialog, which offers "Variable", instead of
            // ItemOptionsDialog.
            await session.Tap(Session.ButtonOf(await session.Shows<ItemMenuDialog>(), "Variable"));
            var variable = await session.Shows<ItemVariableDialog>();
            await session.Host.Run(() =>
            {
                // The first entry is the extra's name and the second its price.
                var fields = Session.All<Entry>(variable).ToList();
                fields[0].Text = "Salsa";
                fields[1].Text = "7.5";
            });
            await session.Tap(Session.ButtonOf(variable, "Guardar"));
            // The extra is listed with the picks and adds 7.5, raising the combo line to 87.5.
            Assert.Equal(new[] { "Paquete Desayuno", "᛫ Cafe Americano\n᛫ Salsa\n", "1", Session.Money(87.5m) }, await Texts(session, Cart(page), combo));
            // 40 for the colas + 87.5 for the combo = 127.5.
            await ShowsTotal(session, page, Session.Money(127.5m));

            await session.ContextAction(Cart(page), cola, "Eliminar");
            Assert.Equal(new[] { combo }, page.SellItems);
            // Only the combo remains, so the total is its 87.5.
            await ShowsTotal(session, page, Session.Money(87.5m));
        }

        [Fact]
        public async Task AnItemsNameComesToTheCartAsTheServerHoldsIt()
        {
            // The name mixes a semicolon, digits and mixed case; it must reach the cart unchanged.
            const string name = "Cerveza Malt; promo Menu2024";
            using var session = new Session().WithServer();
            // The stored item is renamed before Start, so the app only ever loads the new name.
            session.Stored(s => s.Items.Single(i => i.Id == 4).Description = name);
            session.Start();
            var page = await session.LoginToSale();
            await Open(session, page, "Bebidas");
            await Add(session, page, name);
            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the line");
            Assert.Equal(name, page.SellItems[0].Description);
        }

        [Fact]
        public async Task ALineAlreadySentToTheKitchenCannotBeEdited()
        {
            using var session = new Session().WithServer();
            // The table's lines are stored as a JSON string, serialized here with Newtonsoft.Json.
            // isPrint marks the line as already sent.
            session.Stored(s =>
            {
                var table = s.Tables.Single(t => t.Name == "Mesa 1");
                // The test sets Status to 2 on the table along with its lines.
                table.Status = 2;
                table.Items = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new Inventario { Id = 1, Description = "Refresco Cola 600ml", Units = 1, Real_Price = 20, Price = 20, isPrint = true } });
                return table;
            });
            session.Start();
            await session.Login("2222");
            var tables = await session.Shows<TablesView>();
            await session.Host.WaitFor(() => Session.All<Button>(tables).Any(b => b.Text == "Ver" && (b.BindingContext as Tables)?.Name == "Mesa 1"), "the tables");
            await session.Tap(Session.All<Button>(tables).Single(b => b.Text == "Ver" && ((Tables)b.BindingContext).Name == "Mesa 1"));
            var page = await session.Shows<MainPage>();
            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the table's line");

            // Tapping the table's printed line must bring the "Restringido" alert, not the line's
            // options.
            await session.TapRow(Cart(page), page.SellItems[0]);
            await session.Host.WaitFor(() => session.Host.Alerts.Contains("Restringido: Los articulos comandeados no se pueden modificar."), "the refusal");
            Assert.Same(page, await session.Front());
        }

        [Fact]
        public async Task TheNoteBecomesTheSalesAnnotation()
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale();
            await Annotate(session, page, "Entregar a las 5");
            await session.Tap(NoteButton(page));
            var note = await session.Shows<NotePage>();
            // Opening the note again shows the annotation saved on the sale.
            await session.Host.Run(() => Assert.Equal("Entregar a las 5", Session.All<Editor>(note).Single().Text));
            await session.Tap(Session.ButtonOf(note, "Cerrar"));

            await Open(session, page, "Bebidas");
            await Add(session, page, "Refresco Cola 600ml");
            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the line");
            await session.Tap(Session.ButtonOf(page, "Cobrar"));
            var pay = await session.Shows<SelectPayPage>();
            // "Pendiente" is the view whose tap command is pay.onPendingCommand. The sale is saved
            // as an invoice, and its Description must hold the annotation.
            await session.Tap(Session.All<View>(pay).First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command == pay.onPendingCommand)));
            await session.Shows<SellOkPage>();
            Assert.Equal("Entregar a las 5", session.Stored(s => s.Invoices.Last().Description));
        }

        [Theory]
        [InlineData("1234", null)]
        [InlineData("5555", "Restringido: Tu usuario no tiene permisos para limpiar la mesa.")]
        public async Task ClearingTheSaleAsksAndIsForAdminsOnly(string code, string refusal)
        {
            using var session = new Session().WithServer().Start();
            var page = await session.LoginToSale(code);
            await PickClient(session, page, "Roble");
            await Annotate(session, page, "urgente");
            await Open(session, page, "Bebidas");
            await Add(session, page, "Refresco Cola 600ml");
            await session.Host.WaitFor(() => page.SellItems.Count == 1, "the line");

            await session.Host.Run(() => page.ToolbarItems.Single(t => t.Text == "Limpiar Venta").Command.Execute(null));
            // The wait ends on the cleared cart for an admin, or on the refusal alert for code
            // 5555.
            await session.Host.WaitFor(() => refusal == null ? page.SellItems.Count == 0 : session.Host.Alerts.Contains(refusal), "the sale cleared or the refusal");
            // The "Limpiar Venta" confirmation is asked only when the user may clear.
            Assert.Equal(refusal == null, session.Host.Alerts.Any(a => a.StartsWith("Limpiar Venta: ")));
            // Clearing resets the client to "Publico en General", empties the annotation and
            // zeroes the total. A refusal keeps client, note and the 18 tier price.
            Assert.Equal(refusal == null ? new[] { "Publico en General", "", Session.Money(0) } : new[] { "Restaurante El Roble", "urgente", Session.Money(18) },
                new[] { page.Client.Name, page.Anotacion, await Total(session, page) });
            Assert.Equal(refusal == null ? 0 : 1, page.SellItems.Count);
        }


        /// <summary>
        /// Each list is found by reference equality of its ItemsSource with the page's collection.
        /// The three helpers rely on those collections staying the same instances.
        /// </summary>
        static ListView Categories(MainPage page) => Session.All<ListView>(page).First(l => l.ItemsSource == page.CatItems);
        static ListView Catalogue(MainPage page) => Session.All<ListView>(page).First(l => l.ItemsSource == page.Items);
        static ListView Cart(MainPage page) => Session.All<ListView>(page).First(l => l.ItemsSource == page.SellItems);
        /// <summary>
        /// Visibility is read from the catalogue's parent, the container that is hidden while the
        /// categories show.
        /// </summary>
        static bool ItemsShown(MainPage page) => ((View)Catalogue(page).Parent).IsVisible;
        /// <summary>
        /// The fourth tappable PancakeView (index 3) opens the sale's annotation.
        /// </summary>
        static View NoteButton(MainPage page) => Session.All<PancakeView>(page).Where(p => p.GestureRecognizers.Count > 0).ElementAt(3);

        /// <summary>A row of a list as its template shows it.</summary>

        static Task<string[]> Texts(Session session, ListView list, object item) =>
            session.Host.Run(() => Session.All<Label>(Session.Row(list, item).View).Select(l => l.Text ?? "").ToArray());

        /// <summary>The amount shown beside "Total" under the cart.</summary>
        static string TotalText(MainPage page) =>
            ((Label)((Grid)Session.All<Label>(page).Single(l => l.Text == "Total").Parent).Children[1]).Text;

        /// <summary>
        /// Reads the total on the host's run, for comparisons that do not wait.
        /// </summary>
        static Task<string> Total(Session session, MainPage page) => session.Host.Run(() => TotalText(page));

        /// <summary>Waits for the total to show that amount: the sale screen sets it a moment after the line.</summary>
        static Task ShowsTotal(Session session, MainPage page, string amount) =>
            session.Host.WaitFor(() => TotalText(page) == amount, "the total " + amount);

        /// <summary>
        /// After tapping a category, the wait needs the catalogue shown and at least one item whose
        /// Category matches that category's Id, so an older category's items do not count.
        /// </summary>
        static async Task Open(Session session, MainPage page, string category)
        {
            await session.Host.WaitFor(() => page.CatItems.Count > 0, "the categories");
            await session.TapRow(Categories(page), page.CatItems.Single(c => c.Name == category));
            await session.Host.WaitFor(() => ItemsShown(page) && page.Items.Any(i => i.Category == page.CatItems.Single(c => c.Name == category).Id), "the items of " + category);
        }

        /// <summary>
        /// Single requires the description to match exactly one loaded item.
        /// </summary>
        static Task Add(Session session, MainPage page, string item) =>
            session.TapRow(Catalogue(page), page.Items.Single(i => i.Description == item));

        /// <summary>
        /// Waits for the sale screen's "Artículo agotado" strip and for it to go away: while it shows,
        /// its static flag would keep a later session's strip hidden.
        /// </summary>
        static async Task ShowsSoldOut(Session session, MainPage page)
        {
            // The page holds a single MesssageView, which contains the strip's Frame and Label.
            var message = await session.Host.Run(() => Session.All<MesssageView>(page).Single());
            await session.Host.WaitFor(() => Session.All<Frame>(message).Single().IsVisible, "the stock message");
            await session.Host.Run(() => Assert.Equal("Artículo agotado", Session.All<Label>(message).Single().Text));
            await session.Host.WaitFor(() => !Session.All<Frame>(message).Single().IsVisible, "the stock message gone");
        }

        /// <summary>
        /// Variants are matched by exact description, and only one may match.
        /// </summary>
        static Task TapVariant(Session session, ItemGroupSelectPage group, string variant)
        {
            var variants = Session.All<ListView>(group).Single();
            return session.TapRow(variants, variants.ItemsSource.Cast<Inventario>().Single(v => v.Description == variant));
        }

        /// <summary>On an open ItemComboSelectPage: on each page the picks found there, then Siguiente or Finalizar.</summary>
        static async Task AddCombo(Session session, MainPage page, params string[] picks)
        {
            // The line count is taken first, so the final wait needs exactly one new line.
            var combo = await session.Shows<ItemComboSelectPage>();
            var count = page.SellItems.Count;
            foreach (var step in await session.Host.Run(() => Session.All<ComboTemplate>(combo).ToList()))
            {
                var list = Session.All<ListView>(step).Single();
                // Picks are matched by box name. The boxes are collected first with ToList, then
                // tapped.
                foreach (var box in list.ItemsSource.Cast<mComboItemBox>().Where(b => picks.Contains(b.name)).ToList())
                    await session.TapRow(list, box);
                // Each step's last button is "Siguiente", or "Finalizar" on the final step.
                await session.Tap(Session.All<Button>(step).Last());
            }
            await session.Host.WaitFor(() => page.SellItems.Count == count + 1, "the combo line");
            await session.Shows<MainPage>();
        }

        /// <summary>The second round button under the cart, a search, and a tap on the client found.</summary>
        static async Task PickClient(Session session, MainPage page, string name)
        {
            // The second tappable PancakeView (index 1) opens the client search.
            await session.Tap(Session.All<PancakeView>(page).Where(p => p.GestureRecognizers.Count > 0).ElementAt(1));
            var search = await session.Shows<ClientSearchPage>();
            await session.Host.Run(() =>
            {
                var bar = Session.All<SearchBar>(search).Single();
                bar.Text = name;
                ((ISearchBarController)bar).OnSearchButtonPressed();
            });
            var list = Session.All<ListView>(search).Single();
            // Waits for the server's results before tapping the first match.
            await session.Host.WaitFor(() => list.ItemsSource.Cast<Clients>().Any(), "the clients found");
            await session.TapRow(list, list.ItemsSource.Cast<Clients>().First());
            // Contains allows a partial name, so "Roble" matches "Restaurante El Roble".
            await session.Host.WaitFor(() => page.Client.Name.Contains(name), "the client of the sale");
        }

        /// <summary>
        /// Waits until the page's Anotacion holds the text, so callers can go on.
        /// </summary>
        internal static async Task Annotate(Session session, MainPage page, string text)
        {
            await session.Tap(NoteButton(page));
            var note = await session.Shows<NotePage>();
            await session.Host.Run(() => Session.All<Editor>(note).Single().Text = text);
            await session.Tap(Session.ButtonOf(note, "Cerrar"));
            await session.Host.WaitFor(() => page.Anotacion == text, "the annotation");
        }

        /// <summary>The pixels (RGB24) of a CODE 128 barcode, as the camera would see it.</summary>
        static byte[] Picture(string code)
        {
            // The code is drawn at 400×100, the size the tests pass to ShowPicture, as BGRA
            // pixels.
            var bgra = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 100 } }.Write(code).Pixels;
            // Four bytes per pixel become three: 400 × 100 × 4 = 160000 bytes turn into 120000.
            var rgb = new byte[bgra.Length / 4 * 3];
            for (int i = 0; i < rgb.Length / 3; i++)
            {
                // Bytes 2, 1 and 0 of each pixel become R, G and B, and alpha is dropped.
                rgb[3 * i] = bgra[4 * i + 2];
                rgb[3 * i + 1] = bgra[4 * i + 1];
                rgb[3 * i + 2] = bgra[4 * i];
            }
            return rgb;
        }
    }
}
