/*
 * Runs a modal camera page that decodes a barcode with ZXing, passes the first decoded text to
 * ResultReturn subscribers and then closes itself. OnAppearing resets the guard flag, picks a
 * resolution and starts scanning, while OnDisappearing stops the camera.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile; 

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerQRPage : ContentPage
    {
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        public ScannerQRPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static, so it is shared by all instances: true while a scanner page is showing.
        /// </summary>
        public static bool Here;
        public EventHandler<string> ResultReturn;
        bool isScanning;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Here = true;
            _scanView.AutoFocus();
            // Must be reset before scanning restarts, or a reopened page would ignore every
            // result.
            isScanning = false;
            _scanView.Options = new ZXing.Mobile.MobileBarcodeScanningOptions
            {
                CameraResolutionSelector = onCameraResolution
            };
            _scanView.IsScanning = true;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Here = false;
            _scanView.IsScanning = false;
        }

        CameraResolution onCameraResolution(System.Collections.Generic.List<CameraResolution> availableResolutions)
        {
            // Uses whichever resolution the list offers first; an empty list yields null.
            return availableResolutions.FirstOrDefault();
        }

        void Handle_OnScanResult
        (ZXing.Result result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Several results can arrive before the pop completes; checked and set on the main
                // thread, this flag lets only the first through.
                if (!isScanning)
                {
                    isScanning = true;
                    // Sender is null, so subscribers receive only the decoded text.
                    ResultReturn?.Invoke(null, result.Text);
                    await this.Navigation.PopModalAsync();
                }
            });
        }

        async void onBack(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await this.Navigation.PopModalAsync();
            });
        }
    }
}
