using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using MyApp.Helpers;
using MyApp.Models;

[assembly: Xamarin.Forms.Dependency(typeof(MyApp.Services.ConnectionService))]

namespace MyApp.Services
{
    /// <summary>
    /// Talks to the ECU over the connected device's Bluetooth socket or Wi-Fi socket. Every request is answered with its
    /// first byte as echo: F0 product table, F1 real-time table, F2 setup table, F3 limit table; writes echo alone.
    /// One request at a time; input left over from an earlier request is discarded before the next one.
    /// </summary>
    public class ConnectionService : IConnectionService
    {
        private const byte ReadProductCode = 0xF0;
        private const byte ReadRealTimeCode = 0xF1;
        private const byte ReadSetupCode = 0xF2;
        private const byte ReadLimitCode = 0xF3;
        private const int RealTimeTableLength = 15;
        private const int LimitTableLength = 318;   // a (min, max) pair for each of the 159 settings that have limits

        private static readonly object Gate = new object();

        public byte[] ReadProductTable(ConnectedDevice connectedDevice)
        {
            return ReadTable(connectedDevice, ReadProductCode, DeviceHelper.ProductTableLength, 1000);
        }

        public byte[] ReadRealTimeTable(ConnectedDevice connectedDevice)
        {
            return ReadTable(connectedDevice, ReadRealTimeCode, RealTimeTableLength, 500);
        }

        public byte[] ReadSetupDataTable(ConnectedDevice connectedDevice)
        {
            return ReadTable(connectedDevice, ReadSetupCode, DeviceHelper.SetupTableLength, 2000);
        }

        public byte[] ReadLimitTable(ConnectedDevice connectedDevice)
        {
            return ReadTable(connectedDevice, ReadLimitCode, LimitTableLength, 1000);
        }

        /// <summary>
        /// Sends the command and returns the reply bytes that have arrived once the first one is in, or null if none
        /// arrives within the timeout (ms).
        /// </summary>
        public byte[] WriteToSerial(byte[] cmdData, ConnectedDevice connectedDevice, int timeout)
        {
            if (cmdData == null || cmdData.Length == 0)
            {
                return null;
            }
            return Exchange(connectedDevice, cmdData, 0, timeout);
        }

        private static byte[] ReadTable(ConnectedDevice connectedDevice, byte code, int length, int timeout)
        {
            byte[] reply = Exchange(connectedDevice, new[] { code }, 1 + length, timeout);
            if (reply == null || reply.Length != 1 + length || reply[0] != code)
            {
                return null;
            }
            var table = new byte[length];
            Array.Copy(reply, 1, table, 0, length);
            return table;
        }

        // Sends the request and reads the reply: replyLength bytes, or with replyLength 0 what has come once the first byte is in.
        private static byte[] Exchange(ConnectedDevice connectedDevice, byte[] request, int replyLength, int timeout)
        {
            lock (Gate)
            {
                try
                {
                    Stream input;
                    Stream output;
                    if (connectedDevice == null || !OpenStreams(connectedDevice, out input, out output))
                    {
                        return null;
                    }

                    var buffer = new byte[replyLength > 0 ? replyLength : 4096];
                    while (ReadWithin(input, buffer, 0, buffer.Length, 1) > 0)
                    {
                    }

                    output.Write(request, 0, request.Length);
                    output.Flush();

                    long deadline = Environment.TickCount64 + timeout;
                    int received = 0;
                    while (received < buffer.Length)
                    {
                        long left = deadline - Environment.TickCount64;
                        int count = left > 0 ? ReadWithin(input, buffer, received, buffer.Length - received, (int)left) : 0;
                        if (count <= 0)
                        {
                            break;
                        }
                        received += count;
                        if (replyLength == 0)
                        {
                            break;
                        }
                    }

                    if (received == 0)
                    {
                        return null;
                    }
                    Array.Resize(ref buffer, received);
                    return buffer;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private static bool OpenStreams(ConnectedDevice connectedDevice, out Stream input, out Stream output)
        {
            input = null;
            output = null;
            if (connectedDevice.IsBluetooth)
            {
                if (connectedDevice.btSocket == null || !connectedDevice.btSocket.IsConnected)
                {
                    return false;
                }
                input = connectedDevice.btSocket.InputStream;
                output = connectedDevice.btSocket.OutputStream;
            }
            else
            {
                if (connectedDevice.wifiSocket == null || !connectedDevice.wifiSocket.Connected)
                {
                    return false;
                }
                input = output = new NetworkStream(connectedDevice.wifiSocket, false);
            }
            return input != null && output != null;
        }

        // Reads what is there within the time (ms); 0 when nothing came (or the stream has ended).
        private static int ReadWithin(Stream stream, byte[] buffer, int offset, int count, int timeout)
        {
            using (var cancel = new CancellationTokenSource(timeout))
            {
                try
                {
                    return stream.ReadAsync(buffer, offset, count, cancel.Token).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    return 0;
                }
            }
        }
    }
}
