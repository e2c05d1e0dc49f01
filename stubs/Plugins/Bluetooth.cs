// Stand-in for Plugin.Bluetooth (Android classic Bluetooth) and the Plugin.BLE contracts the app names (iOS).
// One paired printer; its "paper" is the file <CAJA_PRINTER_DIR or ./printer>/<address with '-'>.bin that
// every write appends to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Bluetooth.Abstractions
{
    public interface IBluetooth : IDisposable
    {
        bool IsSupportedByDevice { get; }
        bool IsTurnedOn { get; }
        IReadOnlyList<IBluetoothDevice> PairedDevices { get; }
    }

    public interface IBluetoothDevice
    {
        string Name { get; }
        string Address { get; }
        bool IsConnected { get; }
        bool IsWriting { get; }
        Task Connect();
        Task Disconnect();
        Task Write(byte[] data);
    }
}

namespace Plugin.Bluetooth
{
    using Plugin.Bluetooth.Abstractions;

    public static class CrossBluetooth
    {
        public static BluetoothAdapter Current { get; } = new BluetoothAdapter();
    }

    public class BluetoothAdapter : IBluetooth
    {
        /// <summary>
        /// Always true in this stub, while the plugin reports whether the device has Bluetooth
        /// hardware.
        /// </summary>
        public bool IsSupportedByDevice => true;
        // A test may switch it off; CAJA_BLUETOOTH_OFF=1 starts it off.
        public bool IsTurnedOn { get; set; } = Environment.GetEnvironmentVariable("CAJA_BLUETOOTH_OFF") != "1";
        /// <summary>
        /// Fixed to one printer in this stub, whereas the plugin lists the devices paired in the
        /// phone's Bluetooth settings.
        /// </summary>
        public IReadOnlyList<IBluetoothDevice> PairedDevices { get; } = new[] { new BluetoothPrinter("BT Printer", "00:11:22:33:44:55") };

        public void Dispose() { }
    }

    public class BluetoothPrinter : IBluetoothDevice
    {
        public BluetoothPrinter(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }
        public bool IsConnected { get; private set; }
        public bool IsWriting { get; private set; }

        static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("CAJA_PRINTER_DIR");
                return string.IsNullOrEmpty(dir) ? "printer" : dir;
            }
        }

        public string PaperFile => Path.Combine(Folder, Address.Replace(':', '-') + ".bin");

        public Task Connect()
        {
            // The printer cannot be reached while Bluetooth is off.
            if (CrossBluetooth.Current.IsTurnedOn)
            {
                Directory.CreateDirectory(Folder);
                IsConnected = true;
            }
            return Task.CompletedTask;
        }

        public Task Disconnect()
        {
            IsConnected = false;
            return Task.CompletedTask;
        }

        public async Task Write(byte[] data)
        {
            if (!IsConnected)
                throw new InvalidOperationException("The printer is not connected.");
            IsWriting = true;
            try
            {
                using (var paper = new FileStream(PaperFile, FileMode.Append, FileAccess.Write))
                    await paper.WriteAsync(data, 0, data.Length);
            }
            finally
            {
                IsWriting = false;
            }
        }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        bool IsAvailable { get; }
        bool IsOn { get; }
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
    }
}
