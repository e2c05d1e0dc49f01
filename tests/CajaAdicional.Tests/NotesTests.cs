/*
 * Exercises pending notes and their payments against the in-process server's stored invoices and
 * payments. A note is reached through a chain of helpers: OpenPending opens "Pendientes" from the
 * front page's menu, OpenNote taps the first invoice, and OpenAbonos continues with "Abonar". Pay
 * enters an amount through the number dialog's digit buttons. Amounts, Rows and Codes read back
 * what the pages show. Each check compares the screen with session.Stored, which reads the
 * server's state.
 */
using System.Linq;
using System.Threading.Tasks;
using CajaAdicional.Models;
using CajaAdicional.Popups;
using CajaAdicional.Views;
using Xamarin.Forms;
using Xunit;

namespace CajaAdicional.Tests
{
    public class NotesTests
    {
        /// <summary>
        /// Both the sale screen and the tables screen offer "Pendientes" in their menu.
        /// </summary>
        [Theory]
        [InlineData("1234", typeof(MainPage))]
        [InlineData("2222", typeof(TablesView))]
        public async Task PendientesListsSearchesAndShowsANote(string code, System.Type screen)
        {
            using var session = new Session().WithServer().Start();
            await session.Login(code);
            await session.Host.WaitFor(() => screen.IsInstanceOfType(((NavigationPage)session.Host.App.MainPage).CurrentPage), screen.Name);
            var notes = await OpenPending(session);

            // A term matching nothing must empty the list, not leave the earlier results.
            await Search(session, notes, "zzz");
            await session.Host.WaitFor(() => Codes(notes).Length == 0, "no note matching zzz");
            // The lower-case term is expected to find the note of Juan Perez, and only that one.
            await Search(session, notes, "juan");
            await session.Host.WaitFor(() => Codes(notes).SequenceEqual(new[] { "0000001" }), "the note of Juan Perez");

            var info = await OpenNote(session, notes);
            await session.Host.Run(() =>
            {
                var texts = Session.All<Label>(info).Select(l => l.Text).ToList();
                // The date text is built with DateTime.ToString under the current culture, and the
                // amounts with Session.Money, so the expectations format them the same way as the
                // page.
                foreach (var shown in new[] { "Ana Caja", "0000001", new System.DateTime(2024, 5, 1, 12, 0, 0).ToString(), "Juan Perez", "Pendiente", Session.Money(86.21m), Session.Money(0), Session.Money(100) })
                    Assert.Contains(shown, texts);
                var lines = Session.All<ListView>(info).Single();
                // The note has a single line item; Row returns the cell that displays it.
                var row = Session.Row(lines, lines.ItemsSource.Cast<Inventario>().Single());
                // The row's labels read units, description and amount, in that order.
                Assert.Equal(new[] { "5", "Refresco Cola 600ml", Session.Money(100) }, Session.All<Label>(row.View).Select(l => l.Text));
                // An unpaid note offers "Abonar" as its only button. A paid one shows "Pagado"
                // instead, as the capping test checks.
                Assert.Equal("Abonar", Session.All<Button>(info).Single().Text);
            });

            await session.Menu(info, "Ver Anotaciones");
            var note = await session.Shows<NotePage>();
            await session.Host.Run(() =>
            {
                var editor = Session.All<Controls.EditorCustom>(note).Single();
                Assert.Equal("Entregar el viernes", editor.Text);
                // The annotation is shown but cannot be edited from the note page.
                Assert.True(editor.IsReadOnly);
            });
            await session.Tap(Session.ButtonOf(note, "Cerrar"));
            Assert.Same(info, await session.Front());
        }

        [Fact]
        public async Task APaymentIsStoredAndEliminarDeletesIt()
        {
            using var session = new Session().WithServer().Start();
            var abonos = await OpenAbonos(session);
            // The note starts at Total 100, Recibido 30 and Faltante 70.
            Assert.Equal(new[] { Session.Money(100), Session.Money(30), Session.Money(70) }, await Amounts(session, abonos));

            await Pay(session, abonos, "Efectivo", "20");
            // The wait requires two rows and a nonzero ID on every row, which the wait's text ties
            // to the list coming back from the server.
            await session.Host.WaitFor(() => Rows(abonos).Count == 2 && Rows(abonos).All(a => a.ID != 0), "the server's list with the new payment");
            // 30 + 20 = 50 received, so 100 − 50 = 50 remain.
            Assert.Equal(new[] { Session.Money(100), Session.Money(50), Session.Money(50) }, await Amounts(session, abonos));
            Assert.Equal(new[] { 30m, 20m }, session.Stored(s => s.Abonos.Where(a => a.InvoiceID == 1).Select(a => a.Total).ToArray()));
            // With 50 still owed, the invoice is not marked paid.
            Assert.Equal(0, session.Stored(s => s.Invoices[0].Paid));

            // The second row is removed through its "Eliminar" context action. The waits then
            // check the server first, then the list.
            await session.ContextAction(abonos.FindByName<ListView>("Data"), Rows(abonos)[1], "Eliminar");
            await session.Host.WaitFor(() => session.Stored(s => s.Abonos.Count(a => a.InvoiceID == 1)) == 1, "the payment deleted on the server");
            await session.Host.WaitFor(() => Rows(abonos).Count == 1, "the list without it");
            Assert.Equal(new[] { Session.Money(100), Session.Money(30), Session.Money(70) }, await Amounts(session, abonos));
        }

        [Fact]
        public async Task AnAmountOverWhatRemainsIsCappedAndPaysTheNote()
        {
            using var session = new Session().WithServer().Start();
            var abonos = await OpenAbonos(session);

            // 500 by card is far over the 70 left; the stored payment is expected to be only the
            // 70.
            await Pay(session, abonos, "Tarjeta", "500");
            var info = await session.Shows<NoteInfoPage>();
            await session.Host.WaitFor(() => Session.All<Button>(info).Single().Text == "Pagado", "the note shown paid");
            await session.Host.Run(() => Assert.Contains(Session.All<Label>(info), l => l.Text == "Pagado"));
            // Payed reaches 30 + 70 = 100, the whole total, and Paid turns to 1.
            Assert.Equal((1, 100m), session.Stored(s => (s.Invoices[0].Paid, s.Invoices[0].Payed)));
            var last = session.Stored(s => s.Abonos.Last());
            // The test asserts the last stored payment has Type 1 and Total 70 and belongs to
            // invoice 1.
            Assert.Equal((1, 1, 70m), (last.InvoiceID, last.Type, last.Total));
            // No number dialog or other popup may remain open after paying.
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);

            await session.Host.Run(() => info.Navigation.PopAsync());
            var notes = await session.Shows<NotesPendingsPage>();
            // A paid note disappears from the pending list.
            await session.Host.WaitFor(() => Codes(notes).Length == 0, "the note gone from the pending list");
        }

        /// <summary>
        /// Waits for at least one note, so later helpers do not read an empty list before the
        /// server answers.
        /// </summary>
        static async Task<NotesPendingsPage> OpenPending(Session session)
        {
            await session.Menu(await session.Front(), "Pendientes");
            var notes = await session.Shows<NotesPendingsPage>();
            await session.Host.WaitFor(() => Codes(notes).Length > 0, "the pending notes");
            return notes;
        }

        /// <summary>
        /// Always opens the first invoice listed.
        /// </summary>
        static async Task<NoteInfoPage> OpenNote(Session session, NotesPendingsPage notes)
        {
            var list = notes.FindByName<ListView>("LstNotes");
            await session.TapRow(list, list.ItemsSource.Cast<Invoice>().First());
            return await session.Shows<NoteInfoPage>();
        }

        /// <summary>
        /// Waits for the payments and for the loading dialog to close before Pay or Amounts reads
        /// the page.
        /// </summary>
        static async Task<AbonosPage> OpenAbonos(Session session)
        {
            await session.LoginToSale();
            var info = await OpenNote(session, await OpenPending(session));
            await session.Tap(Session.ButtonOf(info, "Abonar"));
            var abonos = await session.Shows<AbonosPage>();
            await session.Host.WaitFor(() => Rows(abonos).Count > 0 && !Acr.UserDialogs.UserDialogs.Instance.IsLoading, "the note's payments");
            return abonos;
        }

        /// <summary>Taps the "Efectivo" or "Tarjeta" bar, types the amount and accepts.</summary>
        static async Task Pay(Session session, AbonosPage abonos, string bar, string amount)
        {
            // The bar is the single Frame with a label reading "Efectivo" or "Tarjeta".
            await session.Tap(Session.All<Frame>(abonos).Single(f => Session.All<Label>(f).Any(l => l.Text == bar)));
            var dialog = await session.Shows<NumberDialogPage>();
            await session.Host.Run(() =>
            {
                // Each character clicks the button with that text, so "500" clicks 5, 0, 0.
                foreach (var key in amount) Session.ButtonOf(dialog, key.ToString()).SendClicked();
                Assert.Equal("Ingrese Cantidad", dialog.Caption);
            });
            // The accept Frame is found by its tap command being the dialog's onAcceptCommand.
            await session.Tap(Session.All<Frame>(dialog).Single(f => f.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.Command == dialog.onAcceptCommand)));
        }

        /// <summary>Total, Recibido and Faltante as the page shows them.</summary>
        static Task<string[]> Amounts(Session session, AbonosPage abonos) => session.Host.Run(() =>
            Session.All<Label>(abonos).Where(l => l.Text != null && l.Text.StartsWith(Session.Money(0).Substring(0, 1))).Select(l => l.Text).ToArray());


        /// <summary>
        /// Reads the payments list's current ItemsSource, so each call sees the server's latest
        /// reply.
        /// </summary>
        static System.Collections.Generic.List<Abonos> Rows(AbonosPage abonos) =>
            abonos.FindByName<ListView>("Data").ItemsSource.Cast<Abonos>().ToList();

        /// <summary>
        /// The invoice codes the pending list now shows, in order.
        /// </summary>
        static string[] Codes(NotesPendingsPage notes) =>
            notes.FindByName<ListView>("LstNotes").ItemsSource.Cast<Invoice>().Select(i => i.InvoiceCode).ToArray();

        /// <summary>
        /// Sets the text and raises the search, as pressing the search key does.
        /// </summary>
        static Task Search(Session session, NotesPendingsPage notes, string text) => session.Host.Run(() =>
        {
            var bar = Session.All<SearchBar>(notes).Single();
            bar.Text = text;
            bar.OnSearchButtonPressed();
        });
    }
}
