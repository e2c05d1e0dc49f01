/*
 * A login screen that binds to itself to show the saved code and the app version. Tapping the
 * action sends that code as a login request through the shared client, with onLogin as the reply
 * handler. A Users reply stores the user and the environment, saves the code and pushes the page
 * chosen for that environment. The static Instance points to this page only while it is visible.
 * The scanner control opens a scan popup unless one is already open.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using CajaAdicional.Socket;
using CajaAdicional.Models;
using CajaAdicional.Dictionary;
using CajaAdicional.Popups;
using CajaAdicional.Helpers;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, INotifyPropertyChanged
    {
        string _code;
        /// <summary>
        /// Set while a login is being sent and cleared 100 ms after the send returns, so repeated
        /// taps in that time send nothing.
        /// </summary>
        bool isLogin = false;
        string _version;
        
        /// <summary>
        /// Set by the constructor and OnAppearing, cleared by OnDisappearing, so it is null while
        /// another page covers this one.
        /// </summary>
        public static LoginPage Instance
        {
            get;
            private set;
        }

        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                OnPropertyChanged("Code");
            }
        }

        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        public LoginPage()
        {
            InitializeComponent();
            Instance = this;
            Code = Helpers.Settings.Code;
            Version = Globals.version;
            // Bindings read Code and Version from the page itself, and the setters' change
            // notifications keep them current.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            Instance = this;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Instance = null;
            base.OnDisappearing();
        }

        async void onAction(object sender, EventArgs e)
        {
            if (!isLogin){
                isLogin = true;
                UserDialogs.Instance.ShowLoading("Iniciando Sesión...");
                var login = new WebPOSLogin
                {
                    Code = Code
                };

                await Globals.client.SendMessage(WebType.Login, login, onLogin);

                await Task.Delay(100);
                isLogin = false;
            }
        }

        async void onScanner(object sender, EventArgs e)
        {
            var ctrl = sender as Xamarin.Forms.PancakeView.PancakeView;
            if (ctrl != null)
            {
                await ctrl.ScaleTo(1.5, 100);
                await ctrl.ScaleTo(1, 100);
            }

            // Only one scan popup at a time.
            if (ScanHostPage.window != null) return;
            var popUp = new ScanHostPage();
            await PopupNavigation.Instance.PushAsync(popUp);
        }

        async void onLogin(object sender, object e)
        {
            try
            {
                // Hidden first, so a reply without a Users object, or a failed send that brings
                // no reply at all, also dismisses the loading dialog.
                UserDialogs.Instance.HideLoading();
                // A sender whose text is not a number throws here, and the catch swallows it, so
                // no navigation happens.
                Globals.Environment = (TypeEnvironment)Convert.ToInt32(sender.ToString());
                var response = e as Users;
                if (response != null)
                {
                    Globals.user = response;
                    // The code is saved only once a Users reply arrives.
                    Helpers.Settings.Code = Code;

                    switch (Globals.Environment)
                    {
                        case TypeEnvironment.Clasic:
                            await Navigation.PushAsync(new MainPage(null));
                            break;
                        case TypeEnvironment.Restaurant:
                        case TypeEnvironment.Bar:
                            await Navigation.PushAsync(new TablesView());
                            break;
                        // Any other environment opens the same page as Clasic.
                        default:
                            await Navigation.PushAsync(new MainPage(null));
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
