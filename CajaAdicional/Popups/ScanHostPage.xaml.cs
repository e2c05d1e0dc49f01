/*
 * Shows a popup that finds servers on the local network or takes a server address from a QR code,
 * then stores the chosen address and makes it the global client connection. A scan runs on a
 * background task that probes each host of the device's subnet. Every host reported through a
 * probe's callback is added to the bound Items list, and tapping an entry asks for confirmation
 * before connecting. A static reference points to the page while it is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CajaAdicional.Socket;
using CajaAdicional.Dictionary;
using CajaAdicional.Helpers;
using Acr.UserDialogs;
using System.Threading;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanHostPage : PopupPage , INotifyPropertyChanged
    {
        /// <summary>
        /// True while a scan task is running; onScan uses it to decide whether a tap starts a scan
        /// or stops one.
        /// </summary>
        bool isScan;
        /// <summary>
        /// Set by the constructor and cleared in OnDisappearing, so it is null whenever no page is
        /// showing.
        /// </summary>
        public static ScanHostPage window { get; private set; }
        ObservableCollection<HostModel> _items;
        /// <summary>
        /// Raises a change notification on set so the bound list picks up a new collection; items
        /// added later are reported by the collection itself.
        /// </summary>
        public ObservableCollection<HostModel> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }


        /// <summary>
        /// Replaced at every scan start; OnScan reads its token once, when it begins.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public ScanHostPage()
        {
            InitializeComponent();
            window = this;
            Items = new ObservableCollection<HostModel>();
            BindingContext = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            window = null;
        }

        async void onClose(object sender, EventArgs e)
        {
            Xamarin.Forms.PancakeView.PancakeView ctrl = sender as Xamarin.Forms.PancakeView.PancakeView;
            if (ctrl != null)
            {
                await ctrl.ScaleTo(1.5, 100);
                await ctrl.ScaleTo(1, 100);
            }
            await PopupNavigation.Instance.PopAsync(true);
        }
        /// <summary>
        /// Plays the same scale animation as the other buttons before toggling the scan.
        /// </summary>
        async void onScan(object sender, EventArgs e)
        {
            Xamarin.Forms.PancakeView.PancakeView ctrl = sender as Xamarin.Forms.PancakeView.PancakeView;
            if (ctrl != null)
            {
                await ctrl.ScaleTo(1.5, 100);
                await ctrl.ScaleTo(1, 100);
            }

            // A second tap while scanning clears the flag and cancels the scan's token source.
            if (isScan)
            {
                isScan = false;
                cancellationTokenSource.Cancel();
            }
            else
            {
                isScan = true;
                // A cancelled source stays cancelled, so each scan takes a new one.
                cancellationTokenSource = new CancellationTokenSource();
                // The scan is not awaited, so the tap handler returns at once while probing goes
                // on in the background.
                Task.Run(() => { OnScan(); }, cancellationTokenSource.Token);
            }
        }
        /// <summary>
        /// Finds the subnet from the first local address and probes hosts 1 to 254 one after
        /// another under a loading dialog.
        /// </summary>
        async Task OnScan()
        {
            // Captured here, so only the source that was current when this run started can stop
            // it.
            CancellationToken token = cancellationTokenSource.Token;
            List<string> lstIp = Globals.GetMyAddress();
            string ip = lstIp.FirstOrDefault();
            string subnet = ip.Substring(0, ip.LastIndexOf(".")) + ".";

            UserDialogs.Instance.ShowLoading("Escaneando Red...");
            await Task.Delay(100);
            for (int i = 1; i < 255; i++)
            {
                // A second tap on the magnifier stops the probing.
                if (token.IsCancellationRequested)
                    break;
                ScanHost scan = new ScanHost($"{subnet}{i}", false);
                scan.CallBack += onHostDetect;
                scan.TryConnect();
                // Stops probing once a global client reports connected; otherwise, unless a second
                // tap stops it, all 254 addresses are tried.
                if (Globals.client != null && Globals.client.IsConnected)
                {
                    break;
                }
            }
            UserDialogs.Instance.HideLoading();
            // The scan is over, so the next tap starts another.
            isScan = false;
        }

        /// <summary>
        /// Wraps the callback's value, turned into text, as a list entry with the app logo.
        /// </summary>
        private void onHostDetect(object sender, object e)
        {
            HostModel address = new HostModel();
            address.Logo = ImageSource.FromFile("icon_logo.png");
            address.Address = e.ToString();
            Items.Add(address);
        }

        /// <summary>
        /// Only after the user says yes is a new global client made for the address, the address
        /// saved to Settings, and the popup closed.
        /// </summary>
        async void onHostTapped(object sender, ItemTappedEventArgs e)
        {
            HostModel item = e.Item as HostModel;
            if (item != null)
            {
                var confirm = await DisplayAlert("Conectar", "¿Desea conectarse al servidor: " + item.Address+ " ?", "Si", "No");
                if (confirm)
                {
                    Globals.client = new ClientSocket(item.Address);
                    Settings.Address = item.Address;
                    await PopupNavigation.Instance.PopAsync(true);
                }
            }
        }
        /// <summary>
        /// Opens the QR scanner as a modal page, then closes this popup; the result handler stays
        /// subscribed on the scanner page.
        /// </summary>
        async void onScanQR(object sender, EventArgs e)
        {
            Xamarin.Forms.PancakeView.PancakeView ctrl = sender as Xamarin.Forms.PancakeView.PancakeView;
            if (ctrl != null)
            {
                await ctrl.ScaleTo(1.5, 100);
                await ctrl.ScaleTo(1, 100);
            }
            Views.ScannerQRPage scannerQR = new Views.ScannerQRPage();
            scannerQR.ResultReturn += onScanQR_Result;
            await Navigation.PushModalAsync(scannerQR);
            await PopupNavigation.Instance.PopAsync(true);
        }
        /// <summary>
        /// Uses the scanned text directly as the server address, with no confirmation and no list
        /// entry.
        /// </summary>
        void onScanQR_Result(object sender, string e)
        {
            HostModel address = new HostModel();
            address.Logo = ImageSource.FromFile("icon_logo.png");
            address.Address = e;
            Globals.client = new ClientSocket(address.Address);
            Settings.Address = address.Address;
        }
    }
}
