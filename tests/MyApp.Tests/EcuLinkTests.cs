/*
 * Tests the ECU link without the UI. Table conversions go bytes to model to bytes and must come
 * back unchanged. ConnectionService reads go to a loopback Peer whose answers each test chooses.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ecu;
using MyApp.Helpers;
using MyApp.Models;
using MyApp.Services;
using Xunit;

namespace MyApp.Tests
{
    // The ECU link under the jobs: table conversions and the connection service's failure answers.
    public class EcuLinkTests
    {
        [Fact]
        public void SetupAndProductTablesSurviveTheRoundTrip()
        {
            var ecu = new EcuServer();
            var setup = ecu.SetupRam;
            // Fixed seed 7: every run fills the setup RAM with the same random bytes.
            new Random(7).NextBytes(setup);
            var model = DeviceHelper.ReadSetupTableFromByteArray(setup);
            // The JSON of both models is compared, so every property must survive the trip through
            // CreateSetupTableByteArray with true.
            var again = DeviceHelper.ReadSetupTableFromByteArray(DeviceHelper.CreateSetupTableByteArray(model, true));
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(model), Newtonsoft.Json.JsonConvert.SerializeObject(again));

            // With false the array is the write frame: the 0xF8 command byte followed by the 1794
            // table bytes.
            var write = DeviceHelper.CreateSetupTableByteArray(model, false);
            Assert.Equal(0xF8, write[0]);
            Assert.Equal(1 + 1794, write.Length);

            var product = ecu.ProductTable;
            Assert.Equal(product, DeviceHelper.CreateProductByteArray(DeviceHelper.ReadProductInfoDataFromByteArray(product)));
            Assert.Equal(1, DeviceHelper.ReadProductInfoDataFromByteArray(product).CalculatedCustomerCode);
        }

        [Fact]
        public void ReadsGiveNullOnSilenceAndOnAWrongEcho()
        {
            var service = new ConnectionService();
            using (var silent = new Peer(request => null))
                Assert.Null(service.ReadRealTimeTable(silent.Device));
            using (var wrongEcho = new Peer(request => new byte[16]))
                Assert.Null(service.ReadRealTimeTable(wrongEcho.Device));
            using (var shortReply = new Peer(request => new byte[] { 0xF1, 1, 2 }))
                Assert.Null(service.ReadRealTimeTable(shortReply.Device));
        }

        // A device on a loopback port that answers each request with what the test says (null: no answer).
        sealed class Peer : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public ConnectedDevice Device { get; }

            public Peer(Func<byte[], byte[]> answer)
            {
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        using var client = listener.AcceptSocket();
                        var buffer = new byte[64];
                        int n;
                        while ((n = client.Receive(buffer)) > 0)
                        {
                            var reply = answer(buffer.Take(n).ToArray());
                            if (reply != null)
                                client.Send(reply);
                        }
                    }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
                // The receive timeout bounds how long a read waits on a silent peer.
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 1000 };
                socket.Connect((IPEndPoint)listener.LocalEndpoint);
                Device = new ConnectedDevice { IsBluetooth = false, wifiSocket = socket };
            }

            public void Dispose()
            {
                Device.wifiSocket.Close();
                listener.Stop();
            }
        }
    }
}
