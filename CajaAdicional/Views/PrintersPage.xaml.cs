/*
 * Lets the user pick a printer paper width, scan for Bluetooth printers and connect to a tapped
 * device, with separate iOS and Android paths throughout. The constructor loads the saved width
 * into the picker index and binds the list to the platform's device collection on the shared BT
 * service. Scanning checks that Bluetooth is present and on, shows a loading overlay and asks the
 * BT service for devices. Tapping a device asks for confirmation and then connects. On iOS it
 * connects by Id and reads; on Android it reconnects and stores the address. Both then send a new
 * line to the printer.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CajaAdicional.Bluetooth;
using Plugin.Bluetooth.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintersPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Picker index behind PrinterIndexSelect: 0 matches Printer80mm false, 1 matches
        /// Printer80mm true.
        /// </summary>
        int printerIndexSelect;
        public PrintersPage()
        {
            InitializeComponent();

            // Seeds the index from the stored setting so the picker opens on the saved width.
            if (CajaAdicional.Helpers.Settings.Printer80mm)
                printerIndexSelect = 1;
            else
                printerIndexSelect = 0;

            // The list shows whichever device collection the BT service exposes for the running
            // platform.
            if (Platforms.OS == PlatformOS.IOS)
            {
                Data.ItemsSource = DependencyService.Get<BT>().IOS_Devices;
            }

            if (Platforms.OS == PlatformOS.Android)
            {
                Data.ItemsSource = DependencyService.Get<BT>().DROID_Devices;
            }

            // Binding to the page itself lets the XAML bind to PrinterIndexSelect and the device
            // list.
            BindingContext = this;
        }

        /// <summary>
        /// The setter raises PropertyChanged. The picker handler writes the backing field directly,
        /// so that path raises no notification.
        /// </summary>
        public int PrinterIndexSelect {
            get => printerIndexSelect;
            set
            {
                printerIndexSelect = value;
                OnPropertyChanged(nameof(PrinterIndexSelect));
            }
        }

        /// <summary>
        /// Scan button handler that defers all checks and the scan itself to searchDevice.
        /// </summary>
        async void onScanDevices(object sender, EventArgs e)
        {
            await searchDevice();
        }

        async void onBuyPrinters(object sender, EventArgs e)
        {
            Xamarin.Forms.Device.OpenUri(new Uri("http://printer-shop.example/tienda/"));
        }

        /// <summary>
        /// Runs one platform branch. On either platform, a missing or disabled adapter ends with
        /// the same warning and no scan. Otherwise it shows a loading overlay and awaits
        /// GetDevices. The overlay is hidden on both success and failure.
        /// </summary>
        async Task searchDevice()
        {
            if (Platforms.OS == PlatformOS.IOS)
            {
                var ios_bluetooth = DependencyService.Get<BT>().IOS_CrossBluetooth();

                if (ios_bluetooth.IsAvailable == true)
                {
                    if (ios_bluetooth.IsOn == false)
                    {
                        await DisplayAlert("Atención", "Las funciones de bluetooth están deshabilitadas en tu dispositivo, habilitalas para usar esta función.", "Aceptar");
                        return;
                    }
                    else
                    {
                        UserDialogs.Instance.ShowLoading("Escaneando Dispositivos...");
                        // Yields briefly after ShowLoading before the scan call starts.
                        await Task.Delay(100);
                        try
                        {
                            await DependencyService.Get<BT>().GetDevices();
                            UserDialogs.Instance.HideLoading();
                        }
                        catch (Exception ex)
                        {
                            // A failed scan hides the overlay and says why, as a failed connect does.
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert("Error", ex.Message, "Ok");
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Atención", "Las funciones de bluetooth están deshabilitadas en tu dispositivo, habilitalas para usar esta función.", "Aceptar");
                }
            }

            if (Platforms.OS == PlatformOS.Android)
            {
                // The using block disposes the Android Bluetooth object whenever the search ends,
                // including on the early return when the adapter is off.
                using (IBluetooth droid_bluetooth = DependencyService.Get<BT>().DROID_CrossBluetooth())
                {
                    if (droid_bluetooth.IsSupportedByDevice)
                    {
                        if (!droid_bluetooth.IsTurnedOn)
                        {
                            await DisplayAlert("Atención", "Las funciones de bluetooth están deshabilitadas en tu dispositivo, habilitalas para usar esta función.", "Aceptar");
                            return;
                        }
                        
                        UserDialogs.Instance.ShowLoading("Escaneando Dispositivos...");
                        await Task.Delay(100);
                        try
                        {
                            await DependencyService.Get<BT>().GetDevices();
                            UserDialogs.Instance.HideLoading();
                        }
                        catch (Exception ex)
                        {
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert("Error", ex.Message, "Ok");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Atención", "Las funciones de bluetooth están deshabilitadas en tu dispositivo, habilitalas para usar esta función.", "Aceptar");
                    }
                }
            }
        }

        /// <summary>
        /// Maps the picker selection onto the stored setting. Index 0 saves false. Any other index,
        /// such as 1, or -1 when nothing is selected, saves true.
        /// </summary>
        void onPrinterIndexSelect(object sender, EventArgs e)
        {
            Picker p = sender as Picker;
            if (p != null)
            {
                printerIndexSelect = p.SelectedIndex;

                if (printerIndexSelect == 0)
                {
                    CajaAdicional.Helpers.Settings.Printer80mm = false;
                }
                else
                {
                    CajaAdicional.Helpers.Settings.Printer80mm = true;
                }
            }
        }

        /*Select the selected device and connect it*/
        async void onItemCommand(object sender, ItemTappedEventArgs e)
        {
            // Cancelling returns before any overlay is shown, so there is nothing to hide.
            var answer = await DisplayAlert("Permiso de conexión", "¿Desea conectarse a este dispositivo?", "Conectar", "Cancelar");
            if (!answer)
                return;
            await Task.Delay(50);
            try
            {
                UserDialogs.Instance.ShowLoading("Conectando");
                await Task.Delay(100);

                /*IOS BLE IMPLEMENTATION*/
                if (Platforms.OS == PlatformOS.IOS)
                {
                    // The as-cast yields null when the tapped item is not an IDevice. The device
                    // is kept both on the BT service and in Globals.
                    DependencyService.Get<BT>().IOS_device = e.Item as IDevice;
                    Globals.ios_device = DependencyService.Get<BT>().IOS_device;
                    if (Globals.ios_device == null)
                        return;
                    // iOS connects by the device Id rendered as a string, then reads from the
                    // device once connected.
                    await DependencyService.Get<BT>().ConnectToDevice(Globals.ios_device.Id.ToString());
                    await DependencyService.Get<BT>().ReadDevice();
                }
                /*IOS BLE IMPLEMENTATION*/

                /*Android BLE IMPLEMENTATION*/
                else
                {
                    DependencyService.Get<BT>().DROID_device = e.Item as IBluetoothDevice;
                    Globals.droid_device = DependencyService.Get<BT>().DROID_device;
                    if (Globals.droid_device == null)
                        return;
                    // A device that is still writing is left alone. The overlay is hidden and the
                    // tap is ignored.
                    if (Globals.droid_device.IsWriting)
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    
                    // An already-connected device is disconnected first, so Connect always starts
                    // from a disconnected state.
                    if (Globals.droid_device.IsConnected)
                    {
                        await Globals.droid_device.Disconnect();
                    }

                    await Globals.droid_device.Connect();

                    // Connect may return without connecting. IsConnected is checked again so that
                    // case gets its own message instead of going on to print.
                    if (!Globals.droid_device.IsConnected)
                    {
                        UserDialogs.Instance.HideLoading();
                        await Task.Delay(100);
                        await DisplayAlert("Error", "No se pudo conectar", "Ok");
                        return;
                    }
                    
                    // Only the Android path stores the device address as the saved printer
                    // identifier.
                    Helpers.Settings.PrinterUUID = Globals.droid_device.Address;
                }
                /*Android BLE IMPLEMENTATION*/
                UserDialogs.Instance.HideLoading();
                // After a successful connect on either platform, a single new line is sent through
                // the printer helper.
                await Bluetooth.Printer.NewLine();
            }
            catch (Exception ex)
            {
                // Any exception during connect, read or print hides the overlay and shows the
                // exception message.
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
    }
}
