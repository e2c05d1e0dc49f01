/*
 * Drives the app end to end through its connection flows, each test building a Session with an
 * in-process server (WithServer) and launching the app with Start. The tests cover finding the
 * server by a LAN scan or by a QR code, the reconnect banner, a login with nothing listening,
 * logging out through menu entries, and messages the server pushes. Several tests empty
 * Settings.Address between creating the session and calling Start, so the app starts with no saved
 * server and the scan page is the way in. The helpers at the end reach that page and pick its
 * round buttons by whether they carry a gesture recognizer, not by name.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CajaAdicional.Helpers;
using CajaAdicional.Models;
using CajaAdicional.Popups;
using CajaAdicional.Socket;
using CajaAdicional.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace CajaAdicional.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public async Task TheScanListsTheServerOnTheLanAndTheChosenOneIsUsedAndSaved()
        {
            var first = Globals.GetMyAddress()[0];
            // All three conditions must hold: the text parses, it is IPv4, and its first byte is
            // 127. An IPv6 or LAN address fails the test before any probe is sent.
            Assert.True(IPAddress.TryParse(first, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork && ip.GetAddressBytes()[0] == 127,
                $"The machine's first address {first} is not in 127.0.0.0/8: the scan would probe another network, so it is not run.");
            using var session = new Session().WithServer();
            // An empty address is the baseline, so the checks below can tell whether declining a
            // host saved anything.
            Settings.Address = "";
            session.Start();

            var scan = await OpenScanHostPage(session);
            // Index 1 of the round buttons is the search, which starts the scan.
            await session.Tap(Pancakes(scan)[1]);
            var list = Session.All<ListView>(scan).Single();
            // Rows can appear while the scan is still running, so the wait also needs the loading
            // dialog to be gone.
            await session.Host.WaitFor(() => scan.Items.Count > 0 && !Acr.UserDialogs.UserDialogs.Instance.IsLoading, "the end of the scan", 20);
            var hosts = list.ItemsSource.Cast<HostModel>().ToList();
            // Only the loopback server answers, so exactly one host is listed.
            Assert.Equal(new[] { "127.0.0.1" }, hosts.Select(h => h.Address));
            await session.Tap(Pancakes(scan)[1]); // a scan that ended, tapped again, scans again
            // The wait needs Items to reach 2, so the second scan's host is added to the one kept
            // from the first. The earlier hosts list still holds one entry.
            await session.Host.WaitFor(() => scan.Items.Count == 2 && !Acr.UserDialogs.UserDialogs.Instance.IsLoading, "the end of the second scan", 20);

            // Answering false declines the "Conectar" confirmation, so the tap below must leave
            // the scan page in front and the address unsaved.
            session.Host.AnswerAlert = a => false;
            await session.TapRow(list, hosts[0]);
            Assert.Same(scan, await session.Front());
            Assert.Equal("", Settings.Address);
            session.Host.AnswerAlert = a => true;
            await session.TapRow(list, hosts[0]);
            await session.Shows<LoginPage>();
            // Alerts are recorded as "Title: Message".
            Assert.Contains("Conectar: ¿Desea conectarse al servidor: 127.0.0.1 ?", session.Host.Alerts);
            Assert.Equal("127.0.0.1", Settings.Address);
            // Logging in through the saved address shows it is the one in use.
            await session.LoginToSale();
        }

        [Fact]
        public async Task AScannedQrCodeGivesTheAddressAndAPictureWithoutOneGivesNothing()
        {
            using var session = new Session().WithServer();
            Settings.Address = "";
            session.Start();

            // Index 2 of the round buttons opens the QR scanner.
            await session.Tap(Pancakes(await OpenScanHostPage(session))[2]);
            var scanner = await session.Shows<ScannerQRPage>();
            var camera = Session.All<ZXingScannerView>(scanner).Single();
            // A 120×120 RGB picture with every byte at 255 holds no code. The scanner page stays
            // in front and no address is saved.
            await session.Host.Run(() => camera.ShowPicture(Enumerable.Repeat((byte)255, 120 * 120 * 3).ToArray(), 120, 120));
            Assert.Same(scanner, await session.Front());
            Assert.Equal("", Settings.Address);

            // BarcodeWriterPixelData writes BGRA pixels, 4 bytes each, for a 200×200 QR code that
            // holds the loopback address.
            var qr = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }.Write("127.0.0.1");
            var rgb = new byte[qr.Width * qr.Height * 3];
            // Each pixel becomes RGB: bytes 2, 1 and 0 are taken and alpha is dropped. For pixel
            // 1, rgb[3..5] become Pixels[6], Pixels[5] and Pixels[4].
            for (int i = 0; i < qr.Width * qr.Height; i++)
                (rgb[3 * i], rgb[3 * i + 1], rgb[3 * i + 2]) = (qr.Pixels[4 * i + 2], qr.Pixels[4 * i + 1], qr.Pixels[4 * i]);
            await session.Host.Run(() => camera.ShowPicture(rgb, qr.Width, qr.Height));
            await session.Shows<LoginPage>();
            Assert.Equal("127.0.0.1", Settings.Address);
            await session.LoginToSale();
        }

        [Fact]
        public async Task TheBannerShowsWhileTheServerIsDownAndHidesWhenItIsBack()
        {
            using var session = new Session().WithServer().Start();
            var login = await session.Shows<LoginPage>();
            // The banner is the single Frame inside the login page's single StatusPage.
            var banner = Session.All<Frame>(Session.All<StatusPage>(login).Single()).Single();
            // The test first waits for a connected, hidden-banner state, so the banner showing
            // later can only come from the stop.
            await session.Host.WaitFor(() => Globals.client.IsConnected && !banner.IsVisible, "the banner to hide");

            session.Server.Stop();
            await session.Host.WaitFor(() => banner.IsVisible && Session.All<Label>(banner).Single().Text == "Reconectando con el servicio", "the reconnecting banner");
            // Calling WithServer again brings a server back on the same session.
            session.WithServer();
            await session.Host.WaitFor(() => !banner.IsVisible, "the banner to hide again", 25);
            // A login after the reconnect shows the client works again.
            await session.LoginToSale();
        }

        [Fact]
        public async Task LoggingInWithNoServerListeningHidesTheLoadingAndStaysOnTheLoginPage()
        {
            // No WithServer here, so nothing listens at the saved loopback address.
            using var session = new Session();
            Settings.Address = "127.0.0.1";
            session.Start();
            var login = await session.Shows<LoginPage>();

            await session.Host.Run(() =>
            {
                // Types the code into the login page's only BorderlessEntry and clicks its
                // "Iniciar Sesión" button, both on the host's UI run.
                Session.All<Controls.BorderlessEntry>(login).Single().Text = "1234";
                Session.ButtonOf(login, "Iniciar Sesión").SendClicked();
            });
            await Task.Delay(200); // the send fails at once; onAction waits 100 ms more
            Assert.False(Acr.UserDialogs.UserDialogs.Instance.IsLoading);
            Assert.Same(login, await session.Front());
        }

        [Fact]
        public async Task SalirOnTheSaleLogsOutToTheLoginPage()
        {
            using var session = new Session().WithServer().Start();
            var sale = await session.LoginToSale();

            await session.Menu(sale, "Salir");
            await session.Shows<LoginPage>();
            Assert.Contains("Confirmación: ¿Desea salir de la venta?", session.Host.Alerts);
            // The server's device table is emptied by the logout.
            Assert.Empty(session.Stored(s => s.Devices.Keys.ToList()));
        }

        [Fact]
        public async Task InRestaurantSalirReturnsToTheTablesAndCerrarSesionLogsOut()
        {
            using var session = new Session().WithServer().Start();
            // Code 2222 belongs to a restaurant user, so the tables screen opens instead of the
            // sale.
            await session.Login("2222");
            var tables = await session.Shows<TablesView>();
            await session.Host.WaitFor(() => Session.All<Button>(tables).Any(b => b.Text == "Ver"), "the tables");
            await session.Tap(Session.All<Button>(tables).First(b => b.Text == "Ver" && b.BindingContext is Tables));

            await session.Menu(await session.Shows<MainPage>(), "Salir");
            var back = await session.Shows<TablesView>();
            // Salir builds a new TablesView instead of returning to the old instance.
            Assert.NotSame(tables, back);
            // Leaving a table keeps the device registered on the server. Only the "Cerrar Sesión"
            // below clears it.
            Assert.NotEmpty(session.Stored(s => s.Devices.Keys.ToList()));

            await session.Menu(back, "Cerrar Sesión");
            await session.Shows<LoginPage>();
            Assert.Contains("Confirmación: ¿Desea cerrar sesión?", session.Host.Alerts);
            Assert.Empty(session.Stored(s => s.Devices.Keys.ToList()));
        }

        [Fact]
        public async Task AnAlertPushedByTheServerShowsAndAPushedLogoutReturnsToLogin()
        {
            using var session = new Session().WithServer().Start();
            await session.LoginToSale();

            await session.Server.PushFrame("ping"); // no message: it is dropped
            await session.Server.Push(WebType.Alert, new WebAlert { Title = "Aviso", Message = "Cierre de caja en 5 minutos" });
            await session.Host.WaitFor(() => session.Host.Alerts.Contains("Aviso: Cierre de caja en 5 minutos"), "the pushed alert");
            Assert.IsType<MainPage>(await session.Front());

            await session.Server.Push(WebType.Logout, "");
            await session.Shows<LoginPage>();
            // The stack depth is recorded on the login page, so the second logout can be shown to
            // push nothing more.
            var pages = await session.Host.Run(() => session.Host.App.MainPage.Navigation.NavigationStack.Count);
            await session.Server.Push(WebType.Logout, "");
            await Task.Delay(200); // onLogout waits 100 ms before it looks for a login page
            Assert.Equal(pages, await session.Host.Run(() => session.Host.App.MainPage.Navigation.NavigationStack.Count));
            // The host loop must have recorded no errors from the dropped frame or the repeated
            // logout.
            Assert.Empty(session.Host.Loop.Errors);
        }

        /// <summary>
        /// Taps the login page's only PancakeView that has a gesture recognizer and waits for the
        /// ScanHostPage. Single fails the test if there are none or several.
        /// </summary>
        static async Task<ScanHostPage> OpenScanHostPage(Session session)
        {
            var login = await session.Shows<LoginPage>();
            await session.Tap(Session.All<Xamarin.Forms.PancakeView.PancakeView>(login).Single(p => p.GestureRecognizers.Count > 0));
            return await session.Shows<ScanHostPage>();
        }

        /// <summary>The round buttons at the foot of the popup: close, search, QR.</summary>
        static Xamarin.Forms.PancakeView.PancakeView[] Pancakes(Page page) =>
            Session.All<Xamarin.Forms.PancakeView.PancakeView>(page).Where(p => p.GestureRecognizers.Count > 0).ToArray();
    }
}
