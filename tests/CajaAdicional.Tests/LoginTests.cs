/*
 * Checks login by code against the in-process server. A valid code must open the screen of the
 * user's environment, fill Globals with the user, hide the loading dialog and save the code. A
 * wrong or empty code must show the server's alert, stay on the login page and keep the previously
 * saved code.
 */
using System.Linq;
using System.Threading.Tasks;
using CajaAdicional.Helpers;
using CajaAdicional.Views;
using Xamarin.Forms;
using Xunit;

namespace CajaAdicional.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// 1234 is a classic-environment cashier who lands on MainPage. 2222 is a restaurant
        /// manager who lands on TablesView.
        /// </summary>
        [Theory]
        [InlineData("1234", typeof(MainPage), TypeEnvironment.Clasic, "Ana Caja")]
        [InlineData("2222", typeof(TablesView), TypeEnvironment.Restaurant, "Roberto Gerente")]
        public async Task ACodeOpensTheScreenOfTheUsersEnvironmentAndIsSaved(string code, System.Type screen, TypeEnvironment environment, string employee)
        {
            using var session = new Session().WithServer().Start();
            await session.Login(code);

            // The screen type arrives as a runtime parameter, so the check uses IsInstanceOfType
            // on the navigation page's current page.
            await session.Host.WaitFor(() => screen.IsInstanceOfType(((NavigationPage)session.Host.App.MainPage).CurrentPage), screen.Name);
            await session.Host.Run(() =>
            {
                Assert.Equal(environment, Globals.Environment);
                Assert.Equal(employee, Globals.user.Name);
                Assert.False(Acr.UserDialogs.UserDialogs.Instance.IsLoading);
                if (screen == typeof(MainPage))
                    Assert.Contains(Session.All<Label>(MainPage.MainSell), l => l.Text == employee);
            });
            Assert.Equal(code, Settings.Code);
        }

        [Theory]
        [InlineData("9999")]
        [InlineData("")]
        public async Task AWrongOrEmptyCodeShowsTheServersAlertAndStaysOnLogin(string code)
        {
            using var session = new Session().WithServer();
            // A code saved before Start lets the last assertion prove that a failed login leaves
            // it unchanged.
            Settings.Code = "1234";
            session.Start();
            await session.Login(code);

            await session.Host.WaitFor(() => session.Host.Alerts.Contains("Aviso: Código incorrecto."), "the server's alert");
            Assert.IsType<LoginPage>(await session.Front());
            await session.Host.Run(() => Assert.False(Acr.UserDialogs.UserDialogs.Instance.IsLoading));
            Assert.Equal("1234", Settings.Code);
        }
    }
}
