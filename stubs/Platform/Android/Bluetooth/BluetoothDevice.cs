// Stand-in for Xamarin.Android: BluetoothDevice, a bonded device reached at a TCP host and port.
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothDevice
    {
        private const string SerialPortProfile = "00001101-0000-1000-8000-00805F9B34FB";
        private readonly string host;
        private readonly int port;

        internal BluetoothDevice(string name, string host, int port)
        {
            Name = name;
            this.host = host;
            this.port = port;
        }

        public string Name { get; }

        public bool FetchUuidsWithSdp() => true;

        public ParcelUuid[] GetUuids() => new[] { new ParcelUuid(UUID.FromString(SerialPortProfile)) };

        /// <summary>
        /// uuid is ignored here; Android finds the service by this UUID.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(host, port);

        public override string ToString() => Name;
    }
}
