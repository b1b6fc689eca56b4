// Stand-in for Xamarin.Android: BluetoothAdapter, whose bonded devices come from a setting.
using System;
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        // BLUETOOTH_BONDED_DEVICES = "Name=host:port;Name2=host:port" (empty or unset: none).
        public ICollection<BluetoothDevice> BondedDevices
        {
            // Unlike Android, which lists the system's paired devices, this builds devices from
            // host:port entries in the BLUETOOTH_BONDED_DEVICES environment variable.
            get
            {
                var devices = new List<BluetoothDevice>();
                string setting = Environment.GetEnvironmentVariable("BLUETOOTH_BONDED_DEVICES") ?? "";
                foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    string[] nameAndAddress = entry.Split('=', 2);
                    int colon = nameAndAddress[1].LastIndexOf(':');
                    devices.Add(new BluetoothDevice(nameAndAddress[0].Trim(), nameAndAddress[1].Substring(0, colon).Trim(), int.Parse(nameAndAddress[1].Substring(colon + 1))));
                }
                return devices;
            }
        }

        public bool CancelDiscovery() => true;
    }
}
