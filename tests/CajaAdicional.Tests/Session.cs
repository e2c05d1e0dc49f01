using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CajaAdicional.Start;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CajaAdicional.Tests
{
    /// <summary>
    /// One run of the app as the start program runs it, with its own settings file and printer
    /// folder in a temporary directory.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "caja-" + Guid.NewGuid().ToString("N"));
        public AppHost Host { get; private set; }
        public PosServer.Server Server { get; private set; }

        public Session()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("CAJA_SETTINGS", Path.Combine(Folder, "settings.json"));
            Environment.SetEnvironmentVariable("CAJA_PRINTER_DIR", Path.Combine(Folder, "paper"));
            Plugin.Permissions.CrossPermissions.Current.Answers.Clear();
            Plugin.Permissions.CrossPermissions.Current.Statuses.Clear();
        }

        /// <summary>Starts the POS server replacement on 127.0.0.1 from its seed, and saves its address.</summary>
        public Session WithServer()
        {
            Server = PosServer.Server.Start(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            Helpers.Settings.Address = "127.0.0.1";
            return this;
        }

        public Session Start()
        {
            Host = AppHost.Start();
            return this;
        }

        /// <summary>Waits until the page in front is a T, and gives it.</summary>
        public async Task<T> Shows<T>() where T : Page
        {
            await Host.WaitFor(() => FrontPage() is T, typeof(T).Name);
            return (T)await Front();
        }

        /// <summary>On the login page: waits for the connection, types the code and presses "Iniciar Sesión".</summary>
        public async Task Login(string code)
        {
            var login = await Shows<Views.LoginPage>();
            await Host.WaitFor(() => Globals.client.IsConnected, "the connection to the server");
            await Host.Run(() =>
            {
                All<Controls.BorderlessEntry>(login).Single().Text = code;
                All<Button>(login).Single(b => b.Text == "Iniciar Sesión").SendClicked();
            });
        }

        /// <summary>Logs in with the code and waits for the sale screen.</summary>
        public async Task<Views.MainPage> LoginToSale(string code = "1234")
        {
            await Login(code);
            return await Shows<Views.MainPage>();
        }

        /// <summary>A touch on a view: a button's click, or the tap of its gesture recognizer.</summary>
        public Task Tap(View view) => Host.Run(() =>
        {
            if (view is Button button) button.SendClicked();
            else view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        });

        /// <summary>A touch on the row of a list that shows the item.</summary>
        public Task TapRow(ListView list, object item) => Host.Run(() =>
            list.NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().IndexOf(item), null));

        /// <summary>A touch on the toolbar item with that text.</summary>
        public Task Menu(Page page, string text) =>
            Host.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == text)).Activate());

        /// <summary>The row that a list's template makes for the item.</summary>
        public static ViewCell Row(ListView list, object item)
        {
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            return cell;
        }

        /// <summary>A touch on a context action (such as "Eliminar") of the item's row.</summary>
        public Task ContextAction(ListView list, object item, string text) =>
            Host.Run(() => ((IMenuItemController)Row(list, item).ContextActions.Single(m => m.Text == text)).Activate());

        public static string Money(decimal amount) => amount.ToString("C");

        /// <summary>The button with that text on a page.</summary>
        public static Button ButtonOf(Element root, string text) => All<Button>(root).Single(b => b.Text == text);

        /// <summary>What the server holds, read under its lock.</summary>
        public T Stored<T>(Func<PosServer.State, T> read)
        {
            lock (Server.State) return read(Server.State);
        }

        /// <summary>The page in front: the top popup, else the top modal, else the navigation's page.</summary>
        public Task<Page> Front() => Host.Run(FrontPage);

        Page FrontPage()
        {
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0) return popups[popups.Count - 1];
            var main = Host.App.MainPage;
            return main.Navigation.ModalStack.LastOrDefault() ?? ((NavigationPage)main).CurrentPage;
        }

        public void Dispose()
        {
            Host?.Dispose();
            Server?.Stop();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>Every element below root, in the logical tree (what the page shows).</summary>
        public static IEnumerable<Element> All(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var e in All(child))
                    yield return e;
        }

        public static IEnumerable<T> All<T>(Element root) => All(root).OfType<T>();
    }
}
