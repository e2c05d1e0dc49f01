// Stand-in for Plugin.DeviceInfo and Plugin.Connectivity: this machine's id (CAJA_DEVICE_ID overrides it)
// and whether a network interface is up (loopback counts unless it is down: the server runs there).
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public string Id
        {
            get
            {
                var id = Environment.GetEnvironmentVariable("CAJA_DEVICE_ID");
                if (!string.IsNullOrEmpty(id))
                    return id;
                return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            }
        }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(i =>
            i.OperationalStatus == OperationalStatus.Up || i.NetworkInterfaceType == NetworkInterfaceType.Loopback && i.OperationalStatus != OperationalStatus.Down);
    }
}
