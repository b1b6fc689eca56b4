/*
 * Holds the current device's link and its decoded tables. IsBluetooth chooses which socket the
 * exchanges use, and the Action properties hold callbacks that other code fills in and invokes.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using Android.Bluetooth;

namespace MyApp.Models
{
    /// <summary>
    /// The device the app is connected to (or the map opened offline): its link and its tables.
    /// </summary>
    public class ConnectedDevice
    {
        public Product ProductDetails { get; set; }
        public SetupTable SetupTableData { get; set; }
        public LimitTable LimitTableData { get; set; }
        public byte[] LimitTableByteArray { get; set; }

        /// <summary>
        /// ConnectionService uses btSocket when this is true and wifiSocket otherwise. It returns
        /// null at once when the chosen socket is null or not connected.
        /// </summary>
        public bool IsBluetooth { get; set; }
        public BluetoothSocket btSocket { get; set; }
        /// <summary>
        /// CommunicationsManager reports CONNECTED whenever either socket is non-null, whatever
        /// IsBluetooth says.
        /// </summary>
        public Socket wifiSocket { get; set; }
        public ObservableCollection<BluetoothDevice> DeviceList { get; set; }
        public int SelectedDeviceIndex { get; set; }
        public BluetoothAdapter mBluetoothAdapter { get; set; }

        public Action assignDeviceWriteCallback { get; set; }
        public Action<string> setActiveRealTimePageCallback { get; set; }
        public Action<string, string, string> displayAlertFromSerialCallback { get; set; }
        public Action<byte[]> graphWriteDeviceCallback { get; set; }
        public Action updateDataLoggerGraphCallback { get; set; }
        public Action removeDataLoggerGraphPointsCallback { get; set; }
        public Action<byte, byte, byte> threePartWriteDeviceCallback { get; set; }
    }
}
