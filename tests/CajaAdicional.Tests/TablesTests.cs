/*
 * Drives the tables screen against a server started from its seed, logging in with different
 * codes. From the tests, 2222 is an admin stored as UserID 2, 3333 is the waiter with UserID 3,
 * and 4444 is a bar user. Occupied sets up the first table before the app starts, and the helpers
 * find cards by table name. Each test asserts two things: what the app shows, and what the server
 * stores, read through Session.Stored. TableUpdate listens as a second tablet to check that table
 * changes are broadcast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AiForms.Renderers;
using CajaAdicional.Models;
using CajaAdicional.Popups;
using CajaAdicional.Security;
using CajaAdicional.Socket;
using CajaAdicional.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace CajaAdicional.Tests
{
    public class TablesTests
    {
        /// <summary>
        /// This is one cart line already sent to the kitchen (isPrint true). Its 40 matches the
        /// Total that Occupied stores.
        /// </summary>
        const string Line = "[{\"Id\":1,\"Description\":\"Refresco Cola 600ml\",\"Price\":40.0,\"Real_Price\":20.0,\"Units\":2.0,\"Inventariar\":true,\"Iva\":16,\"order_id\":1,\"isPrint\":true,\"isKDA\":true}]";

        /// <summary>A server whose Mesa 1 (ID 1) is occupied by the user with that id, with one sent line for client 2.</summary>
        static Session Occupied(int userId, string employee)
        {
            // The session is not started yet, so callers can change server state before calling
            // Start, as the tax test does.
            var session = new Session().WithServer();
            session.Stored(s =>
            {
                // The tuple assignment edits the first seeded table under the server lock. It
                // returns the table only because Stored needs a result. Status 2 is the state
                // whose card shows "Pedido".
                var t = s.Tables[0];
                (t.Status, t.UserID, t.Employee, t.Items, t.ClientID, t.Total) = (2, userId, employee, Line, 2, 40);
                return t;
            });
            return session;
        }

        /// <summary>
        /// Single throws if the page holds no grid or more than one.
        /// </summary>
        static GridCollectionView Grid(Page page) => Session.All<GridCollectionView>(page).Single();

        /// <summary>
        /// Names come from each card's bound table, in the order the grid shows them.
        /// </summary>
        static List<string> Names(Page page) => Grid(page).Children.Select(c => ((Tables)c.BindingContext).Name).ToList();

        /// <summary>
        /// Single fails when the name is missing or appears twice, so a duplicated card also fails
        /// the test.
        /// </summary>
        static View Card(Page page, string name) => Grid(page).Children.Single(c => ((Tables)c.BindingContext).Name == name);

        /// <summary>Logs in and waits for the tables screen showing that table.</summary>
        static async Task<TablesView> Tables(Session session, string code, string table)
        {
            // The login page leads straight to the tables screen for these users.
            await session.Login(code);
            var page = await session.Shows<TablesView>();
            // The table list arrives after the page appears, so the test waits for a known name
            // before using the cards.
            await session.Host.WaitFor(() => Names(page).Contains(table), table);
            return page;
        }

        /// <summary>Presses "Ver" on a table's card and waits for its sale screen.</summary>
        static async Task<MainPage> Open(Session session, TablesView page, string table)
        {
            await session.Tap(Session.ButtonOf(Card(page, table), "Ver"));
            var sale = await session.Shows<MainPage>();
            // The sale screen takes the table's name as its title, which confirms the right table
            // was opened.
            Assert.Equal(table, sale.Title);
            return sale;
        }

        /// <summary>
        /// The cart is the list bound to the very collection SellItems, not one with equal
        /// contents.
        /// </summary>
        static ListView Cart(MainPage sale) => Session.All<ListView>(sale).Single(l => l.ItemsSource == sale.SellItems);


        [Fact]
        public async Task TheFirstAreasTablesShowTheirStatusAndAnotherAreaOrARefreshListsItsTables()
        {
            using var session = Occupied(3, "Pedro Mesero").Start();
            var page = await Tables(session, "2222", "Mesa 1");
            await session.Host.Run(() =>
            {
                // Only the first area's tables are listed at first. The other area's tables appear
                // after its button is pressed.
                Assert.Equal(new[] { "Mesa 1", "Mesa 2", "Mesa 3" }, Names(page));
                Assert.Equal(new[] { "Salon", "Terraza" }, Session.All<Button>(page).Where(b => b.BindingContext is Places).Select(b => b.Text));
                Assert.Equal(new[] { "Pedido", "Mesa 1", "Pedro Mesero" }, Session.All<Label>(Card(page, "Mesa 1")).Select(l => l.Text));
                Assert.Equal(new[] { "Libre", "Mesa 2", "" }, Session.All<Label>(Card(page, "Mesa 2")).Select(l => l.Text));
                // The card's colour sits on the labels' parent, so the first label's parent is the
                // card itself.
                Assert.Equal(TableColors.Pedido, ((VisualElement)Session.All<Label>(Card(page, "Mesa 1")).First().Parent).BackgroundColor);
                Assert.Equal(TableColors.Libre, ((VisualElement)Session.All<Label>(Card(page, "Mesa 2")).First().Parent).BackgroundColor);
            });

            await session.Tap(Session.ButtonOf(page, "Terraza"));
            await session.Host.WaitFor(() => Names(page).SequenceEqual(new[] { "Terraza 1", "Terraza 2" }), "Terraza's tables");

            // The server gains a table behind the app's back. Returning 0 only satisfies Stored.
            session.Stored(s => { s.Tables.Add(new Tables { ID = 20, PlaceID = 2, Name = "Terraza 3", Items = "" }); return 0; });
            // The pull-to-refresh gesture is what makes the screen fetch the list again.
            await session.Host.Run(() => Grid(page).SendRefreshing());
            await session.Host.WaitFor(() => Names(page).Contains("Terraza 3"), "the refreshed list");
        }

        [Fact]
        public async Task InBarModeTheUserIsTheArea()
        {
            using var session = new Session().WithServer().Start();
            // With code 4444 the tables shown are the bar's, not the first area's.
            var page = await Tables(session, "4444", "Barra 1");
            await session.Host.Run(() => Assert.Equal(new[] { "Barra 1", "Barra 2" }, Names(page)));
        }

        [Fact]
        public async Task AWaiterOpensHisTableWithItsLinesAndClientButCannotChargeOrDeleteLines()
        {
            using var session = Occupied(3, "Pedro Mesero").Start();
            var page = await Tables(session, "3333", "Mesa 1");
            var sale = await Open(session, page, "Mesa 1");
            // Client ID 2 only shows up once the table's stored order has loaded.
            await session.Host.WaitFor(() => sale.Client.ID == 2, "the table's client");
            var line = await session.Host.Run(() =>
            {
                // A row height of 0 hides the charge row from this waiter.
                Assert.Equal(0, sale.ChargeRowHeight.Value);
                // The total comes from the stored line, not from anything typed on this screen.
                Assert.Equal(40m, sale.CurrentTotal);
                return sale.SellItems.Single();
            });
            Assert.Equal("Refresco Cola 600ml", line.Description);

            await session.ContextAction(Cart(sale), line, "Eliminar");
            // Deleting is refused with an alert, and the next check shows the line is still there.
            await session.Host.WaitFor(() => session.Host.Alerts.Contains("Restringido: Tu usuario no tiene permisos paras eliminar articulos."), "the refusal");
            await session.Host.Run(() => Assert.Single(sale.SellItems));
        }

        [Theory]
        [InlineData("3333", true)]
        [InlineData("2222", false)]
        public async Task OnlyTheTablesWaiterOrAnAdminMayOpenAnOccupiedTable(string code, bool refused)
        {
            using var session = Occupied(4, "Otro Mesero").Start();
            var page = await Tables(session, code, "Mesa 1");
            // The same button gives either a refusal or the sale screen, depending on who logs in.
            await session.Tap(Session.ButtonOf(Card(page, "Mesa 1"), "Ver"));
            if (refused)
            {
                await session.Host.WaitFor(() => session.Host.Alerts.Contains("Restringido: Solo el mesero de la mesa puede realizar las ordenes."), "the refusal");
                // After a refusal the tables screen stays in front.
                Assert.Same(page, await session.Front());
            }
            else Assert.Equal("Mesa 1", (await session.Shows<MainPage>()).Title);
        }

        [Fact]
        public async Task OrderingSavesTheLinesSendsThemToTheKitchenAndEveryTabletSeesIt()
        {
            using var session = new Session().WithServer().Start();
            var page = await Tables(session, "2222", "Mesa 1");
            // A second WebSocket client plays another tablet. It connects before the order so it
            // is listening when the update goes out.
            using var other = new ClientWebSocket();
            await other.ConnectAsync(new Uri("ws://127.0.0.1:21021/"), CancellationToken.None);
            var sale = await Open(session, page, "Mesa 1");

            await session.Host.WaitFor(() => sale.CatItems.Count > 0, "the categories");
            // Tapping the first category loads its items. The test then waits for item 1 before
            // tapping it.
            await session.TapRow(Session.All<ListView>(sale).Single(l => l.ItemsSource == sale.CatItems), sale.CatItems[0]);
            await session.Host.WaitFor(() => sale.Items.Any(i => i.Id == 1), "the items");
            await session.TapRow(Session.All<ListView>(sale).Single(l => l.ItemsSource == sale.Items), sale.Items.First(i => i.Id == 1));
            await session.Host.WaitFor(() => sale.SellItems.Count == 1, "the line in the cart");
            await SaleTests.Annotate(session, sale, "Sin cebolla");
            // Ordering sends the cart and goes back to the tables screen.
            await session.Tap(Session.ButtonOf(sale, "Ordenar"));

            var tables = await session.Shows<TablesView>();
            // Status 2 is set on the card only after the server has accepted the order.
            await session.Host.WaitFor(() => Names(tables).Contains("Mesa 1") && ((Tables)Card(tables, "Mesa 1").BindingContext).Status == 2, "the ordered card");
            var stored = session.Stored(s => s.Tables[0]);
            // The admin's user id and name are stored on the table. The total is 20 for the single
            // line, and the annotation is kept too.
            Assert.Equal((2, 2, "Roberto Gerente", 20m, "Sin cebolla"), (stored.Status, stored.UserID, stored.Employee, stored.Total, stored.Anotation));
            // Ordering starts the table's timer at the current time, within the last minute.
            Assert.True(stored.IsTimer && stored.Time > DateTime.Now.AddMinutes(-1));
            // The stored line is marked as printed, meaning it was sent to the kitchen.
            Assert.True(JsonConvert.DeserializeObject<List<Inventario>>(stored.Items).Single().isPrint);
            // The other tablet must get a TableUpdate that shows the table as ordered.
            var seen = await TableUpdate(other, l => l.Any(t => t.Name == "Mesa 1" && t.Status == 2));
            Assert.Equal("Roberto Gerente", seen.Single(t => t.Name == "Mesa 1").Employee);

            sale = await Open(session, tables, "Mesa 1");
            Assert.Equal("Sin cebolla", sale.Anotacion);
            var line = await session.Host.Run(() => sale.SellItems.Single());
            Assert.True(line.isPrint);
            await session.TapRow(Cart(sale), line);
            // A line already sent to the kitchen cannot be edited. Tapping it only raises this
            // alert.
            await session.Host.WaitFor(() => session.Host.Alerts.Contains("Restringido: Los articulos comandeados no se pueden modificar."), "the locked line");
        }

        [Fact]
        public async Task OrderingAnEmptyCartFreesTheTable()
        {
            using var session = Occupied(2, "Roberto Gerente").Start();
            var page = await Tables(session, "2222", "Mesa 1");
            var sale = await Open(session, page, "Mesa 1");
            await session.Host.WaitFor(() => sale.Client.ID == 2, "the table's order from the server");
            // An admin may delete the table's only line, which leaves the cart empty before
            // ordering.
            await session.ContextAction(Cart(sale), await session.Host.Run(() => sale.SellItems.Single()), "Eliminar");
            await session.Tap(Session.ButtonOf(sale, "Ordenar"));

            var tables = await session.Shows<TablesView>();
            await session.Host.WaitFor(() => Names(tables).Contains("Mesa 1") && ((Tables)Card(tables, "Mesa 1").BindingContext).Status == 0, "the freed card");
            var stored = session.Stored(s => s.Tables[0]);
            // Freeing the table resets its status and user id to 0 and clears its employee and
            // items.
            Assert.Equal((0, 0, "", ""), (stored.Status, stored.UserID, stored.Employee, stored.Items));
        }

        [Fact]
        public async Task ANewTableIsCreatedInTheCurrentAreaAndShown()
        {
            using var session = new Session().WithServer().Start();
            var page = await Tables(session, "2222", "Mesa 1");
            await session.Tap(Session.ButtonOf(page, "Terraza"));
            await session.Host.WaitFor(() => Names(page).Contains("Terraza 1"), "Terraza's tables");
            await session.Host.Run(() => page.ToolbarItems.Single(t => t.Text == "+ Mesa").Command.Execute(null));
            var dialog = await session.Shows<NewTableDialogPage>();

            await session.Tap(Session.ButtonOf(dialog, "Crear"));
            // An empty name is refused with an alert, and the dialog stays in front.
            await session.Host.WaitFor(() => session.Host.Alerts.Contains("Requerido: El nombre de la mesa es requerido"), "the refusal");
            Assert.Same(dialog, await session.Front());

            await session.Host.Run(() =>
            {
                // The name is typed with spaces around it. The table is then found as "Terraza 9",
                // so the spaces are trimmed.
                Session.All<Entry>(dialog).Single().Text = " Terraza 9 ";
                // Index 5 must store 6 persons, as the assertion below requires.
                Session.All<Picker>(dialog).First().SelectedIndex = 5;
                Session.ButtonOf(dialog, "Crear").SendClicked();
            });
            await session.Host.WaitFor(() => Names(page).Contains("Terraza 9"), "the new table");
            Assert.Same(page, await session.Front());
            var stored = session.Stored(s => s.Tables.Single(t => t.Name == "Terraza 9"));
            // PlaceID 2 is Terraza, the area chosen before the dialog opened.
            Assert.Equal((2, 6), (stored.PlaceID, stored.Persons));
            // The test waits a little so that any late timeout alert would have time to appear.
            await Task.Delay(700);
            Assert.DoesNotContain(session.Host.Alerts, a => a.StartsWith("Tiempo agotado"));
        }

        [Fact]
        public async Task ChargingATableWithItsAddedTaxFreesIt()
        {
            using var session = Occupied(2, "Roberto Gerente");
            // The only "}]" ends the array, so Replace adds a second, taxed line after the first.
            session.Stored(s => s.Tables[0].Items = Line.Replace("}]", "},{\"Id\":3,\"Description\":\"Jugo de Naranja\",\"Price\":25.0,\"Real_Price\":25.0,\"Units\":1.0,\"Iva\":16,\"TypeImpuesto\":1,\"order_id\":2,\"isPrint\":true}]"));
            session.Start();
            var page = await Tables(session, "2222", "Mesa 1");
            var sale = await Open(session, page, "Mesa 1");
            await session.Host.WaitFor(() => sale.Client.ID == 2, "the table's order from the server");
            Assert.Equal(69m, await session.Host.Run(() => sale.CurrentTotal)); // 40 + 25 + 16% of 25 added
            await session.Tap(Session.ButtonOf(sale, "Cobrar"));
            var pay = await session.Shows<SelectPayPage>();
            // Typing 7 and then 0 enters 70, which covers the 69 total.
            await session.Tap(Session.ButtonOf(pay, "7"));
            await session.Tap(Session.ButtonOf(pay, "0"));
            // The accept control is the card whose tap recognizer runs the page's onAcceptCommand.
            await session.Tap(Session.All<Xamarin.Forms.PancakeView.PancakeView>(pay).Single(p => p.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command == pay.onAcceptCommand)));

            await session.Shows<SellOkPage>();
            var stored = session.Stored(s => s.Tables[0]);
            // A charged table is freed, and its items are cleared.
            Assert.Equal((0, ""), (stored.Status, stored.Items));
            // The newest invoice carries the full total, including the added tax.
            Assert.Equal(69m, session.Stored(s => s.Invoices.Last().Total));
        }

        /// <summary>Reads frames on another tablet's socket until a TableUpdate list that passes.</summary>
        static async Task<List<Tables>> TableUpdate(ClientWebSocket ws, Func<List<Tables>, bool> passes)
        {
            // One 10-second limit covers the whole loop. Running out throws, so a missing update
            // fails the test.
            using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // The buffer is reused for every frame. Each message is built up in its own
            // StringBuilder.
            var buffer = new byte[65536];
            while (true)
            {
                var text = new StringBuilder();
                WebSocketReceiveResult r;
                // A message may come in several frames, and they are joined until EndOfMessage.
                do
                {
                    r = await ws.ReceiveAsync(buffer, cancel.Token);
                    text.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                } while (!r.EndOfMessage);
                // Messages arrive encrypted, so they are decrypted before being parsed as a
                // WebMessage.
                var msg = JsonConvert.DeserializeObject<WebMessage>(Seguridad.Desencriptar(text.ToString()));
                // Other kinds of message are skipped.
                if (msg.Type != (int)WebType.TableUpdate) continue;
                // Data is turned back into JSON text so it can be read as a list of tables.
                var list = JsonConvert.DeserializeObject<List<Tables>>(msg.Data.ToString());
                // A list that fails the check is dropped, and reading goes on, because an earlier
                // update may come before the expected one.
                if (passes(list)) return list;
            }
        }
    }
}
