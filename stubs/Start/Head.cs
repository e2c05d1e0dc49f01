// Stand-in for the Android head (CajaAdicional.Droid): the DependencyService classes that the
// head registers for the shared code, over the plugin stand-ins of stubs/Plugins.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CajaAdicional.Bluetooth;
using CajaAdicional.Interface;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Bluetooth;
using Plugin.Bluetooth.Abstractions;
using Websockets;

namespace CajaAdicional.Start
{
    public sealed class WebsocketConnection : IWebsocketConnection
    {
        public void Link() => WebSocketFactory.Init(() => new WebSocketConnection());
    }

    public sealed class Audio : IAudio
    {
        public void PlayAudioFile(string fileName) => Console.WriteLine("[Audio] " + fileName);
    }

    /// <summary>
    /// The printer connection of the Android head, over Plugin.Bluetooth's paired devices. The
    /// iOS members belong to the iOS head and are not available here.
    /// </summary>
    public sealed class PrinterConnection : BT
    {
        IBluetooth adapter;

        public IDevice IOS_device { get; set; }
        public IBluetoothDevice DROID_device { get; set; }
        public ObservableCollection<IDevice> IOS_Devices { get; } = new ObservableCollection<IDevice>();
        public ObservableCollection<IBluetoothDevice> DROID_Devices { get; } = new ObservableCollection<IBluetoothDevice>();

        public void Init() => adapter = CrossBluetooth.Current;

        public Task ConnectToDevice(string uuid)
        {
            DROID_device = adapter.PairedDevices.FirstOrDefault(d => d.Address == uuid);
            return DROID_device == null ? Task.CompletedTask : DROID_device.Connect();
        }

        public IBluetoothLE IOS_CrossBluetooth() => throw new PlatformNotSupportedException("BLE belongs to the iOS head");

        public IBluetooth DROID_CrossBluetooth() => adapter;

        public Task GetDevices()
        {
            DROID_Devices.Clear();
            foreach (var device in adapter.PairedDevices)
                DROID_Devices.Add(device);
            return Task.CompletedTask;
        }

        public Task ReadDevice() => throw new PlatformNotSupportedException("BLE belongs to the iOS head");
    }
}
