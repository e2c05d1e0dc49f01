using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Bluetooth.Abstractions;

namespace CajaAdicional.Bluetooth
{
    /// <summary>
    /// Implemented by the platform head (DependencyService): the Bluetooth printer connection.
    /// Android works through Plugin.Bluetooth (DROID_*), iOS through Plugin.BLE (IOS_*).
    /// ConnectToDevice sets the device for the current platform before its first await, so the
    /// caller can read it right after the call.
    /// </summary>
    public interface BT
    {
        void Init();
        Task ConnectToDevice(string uuid);
        IDevice IOS_device { get; set; }
        IBluetoothDevice DROID_device { get; set; }
        ObservableCollection<IDevice> IOS_Devices { get; }
        ObservableCollection<IBluetoothDevice> DROID_Devices { get; }
        IBluetoothLE IOS_CrossBluetooth();
        IBluetooth DROID_CrossBluetooth();
        Task GetDevices();
        Task ReadDevice();
    }
}
