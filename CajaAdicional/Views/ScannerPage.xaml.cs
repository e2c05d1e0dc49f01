/*
 * Runs a camera barcode scan page that passes read codes as text to subscribers of ResultReturn.
 * Appearing sets the static Here flag and starts scanning through ScanInit, and disappearing
 * clears Here and stops the camera. Scan results are handled on the main thread, where the
 * isScanning flag admits one read at a time. Each accepted read vibrates, beeps and briefly shows
 * a bound Message, and scanning restarts only if the page is still shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using CajaAdicional.Helpers;
using System.Threading.Tasks;
using CajaAdicional.Interface;

namespace CajaAdicional.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ScannerPage : ContentPage {
        #region Propiedades
        private string _message;
        /// <summary>
        /// Static, so it is shared by all ScannerPage instances; Handle_OnScanResult checks it
        /// before restarting the scanner.
        /// </summary>
        public static bool Here;
        /// <summary>
        /// Called with a null sender and the scanned text. With no subscriber, a read still sets
        /// isScanning and waits, but gives no vibration, sound or message.
        /// </summary>
        public EventHandler<string> ResultReturn;
        private bool isScanning;
        #endregion
        #region Public
        public string Message {
            get { return _message; }
            set {
                _message = value;
                // The page is its own BindingContext, so raising this lets a XAML binding to
                // Message refresh.
                OnPropertyChanged ("Message");
            }
        }

        MainPage RootPage => Application.Current.MainPage as MainPage;
        #endregion

        #region OnMethod
        public ScannerPage () {
            InitializeComponent ();
            BindingContext = this;
        }
        #endregion

        #region Override
        protected override void OnAppearing () {
            base.OnAppearing ();
            Here = true;
            ScanInit ();
        }

        protected override void OnDisappearing () {
            base.OnDisappearing ();
            Here = false;
            _scanView.IsScanning = false;
        }
        #endregion
        #region Methods
        private void ScanInit () {
            _scanView.AutoFocus();
            _scanView.Options = new MobileBarcodeScanningOptions () {
                CameraResolutionSelector = onCameraResolution
            };
            _scanView.IsScanning = true; // Comienza el escaneo
            // Reopens the gate in Handle_OnScanResult once the lockout ends.
            isScanning = false;
        }

        private CameraResolution onCameraResolution (List<CameraResolution> availableResolutions) {
            // Takes the first resolution the platform lists, without ranking; an empty list gives
            // null.
            return availableResolutions.FirstOrDefault ();
        }

        private void Handle_OnScanResult (Result result) {
            // Runs the isScanning check and the Message updates on the main thread.
            Device.BeginInvokeOnMainThread (async () => {
                if (isScanning == false) {
                    isScanning = true;
                    if (ResultReturn != null) {
                        
                        AppHelper.Vibrate (1);
                        DependencyService.Get<IAudio> ().PlayAudioFile ("beep.wav");
                        await onMessage ("Codigo escaneado");
                        ResultReturn (null, result.Text);
                    }
                    // isScanning stays true through the beep, the 250 ms message and this 1000 ms
                    // wait, so one read locks out new ones for about 1.25 s before ScanInit clears
                    // the flag. A page left in that time keeps its camera off; OnAppearing starts
                    // it again.
                    await Task.Delay (1000); // Espera para evitar que lea muchas veces el codigo de barras
                    if (Here)
                        ScanInit ();
                }
            });
        }

        async Task onMessage (string message) {
            Message = message;
            await Task.Delay (250);
            // Clearing after 250 ms makes the message a brief flash.
            Message = string.Empty;
        }

        async void onBack (object sender, EventArgs e) {
            // Pops the top modal page; when that is this page, OnDisappearing stops the camera.
            Device.BeginInvokeOnMainThread (async () => {
                await Navigation.PopModalAsync ();
            });
        }
        #endregion
    }
}
