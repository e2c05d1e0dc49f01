/*
 * Checks how the app starts, using a fresh Session each time. One test checks that saved settings
 * fill the login page and the printer, and that the client connects to the saved address. The
 * other checks that a denied permission ends the run with an alert. The fixed loopback port works
 * because the assembly runs its tests one at a time.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading.Tasks;
using CajaAdicional.Controls;
using CajaAdicional.Helpers;
using CajaAdicional.Views;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace CajaAdicional.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartsOnTheLoginPageWithTheSavedCodeServerAndPrinter()
        {
            using var session = new Session();
            // These are saved before Start so that the app reads them when it launches.
            Settings.Code = "1234";
            Settings.Address = "127.0.0.1";
            Settings.PrinterUUID = "00:11:22:33:44:55";
            // A plain TCP listener takes the app's connection to the saved address, so the raw
            // first line of its request can be read.
            var listener = new TcpListener(IPAddress.Loopback, 21021);
            listener.Start();
            try
            {
                session.Start();

                var login = Assert.IsType<LoginPage>(await session.Front());
                await session.Host.Run(() =>
                {
                    Assert.Equal("1234", Session.All<BorderlessEntry>(login).Single().Text);
                    Assert.Contains(Session.All<Label>(login), l => l.Text == "Version: " + Globals.version);
                    Assert.Equal("00:11:22:33:44:55", Globals.droid_device.Address);
                    Assert.True(Globals.droid_device.IsConnected);
                });

                // The status banner connects the client made at start to the saved address.
                var accept = listener.AcceptTcpClientAsync();
                // WhenAny gives back the accept task only if a connection arrives within 5
                // seconds.
                Assert.Same(accept, await Task.WhenAny(accept, Task.Delay(5000)));
                using var client = await accept;
                var request = await new StreamReader(client.GetStream()).ReadLineAsync();
                Assert.Equal("GET /TeltelinPOS HTTP/1.1", request);

                // Both count as granted when no answer is set, because the Session constructor
                // cleared all answers.
                Assert.Equal(PermissionStatus.Granted, await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage));
                Assert.Equal(PermissionStatus.Granted, await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera));
                Assert.Empty(session.Host.Alerts);
                Assert.False(session.Host.Loop.Finished.IsCompleted);
            }
            finally
            {
                // The listener is stopped in finally, so the port is free for the next test even
                // after a failed assertion.
                listener.Stop();
            }
        }

        [Fact]
        public async Task ShowsItsAlertAndQuitsWhenAPermissionIsDenied()
        {
            using var session = new Session();
            CrossPermissions.Current.Answers[Permission.Camera] = PermissionStatus.Denied;
            session.Start();

            var finished = session.Host.Loop.Finished;
            // The app's loop must finish within 5 seconds of Start.
            Assert.Same(finished, await Task.WhenAny(finished, Task.Delay(5000)));
            Assert.Contains("Permission Required: One or more required permissions were not granted, cannot continue", session.Host.Alerts);
        }
    }
}
