// Stand-in for Xamarin.Android: BluetoothSocket, carried over a TCP connection to the device's host and port.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public class BluetoothSocket : IDisposable
    {
        private readonly string host;
        private readonly int port;
        private TcpClient client;
        private NetworkStream stream;

        internal BluetoothSocket(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public bool IsConnected => client != null && client.Connected;

        // One network stream carries both directions; its ReadTimeout can be set.
        public Stream InputStream => stream;

        /// <summary>
        /// This is the same object as InputStream, whereas Android gives two separate streams.
        /// </summary>
        public Stream OutputStream => stream;

        public void Connect()
        {
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(host, port);
            }
            catch (SocketException e)
            {
                tcp.Dispose();
                throw new Java.IO.IOException(e.Message);
            }
            client = tcp;
            stream = tcp.GetStream();
        }

        public Task ConnectAsync() => Task.Run(Connect);

        public void Close()
        {
            client?.Close();
            client = null;
        }

        public void Dispose() => Close();
    }
}
