// Stand-in for the ECU device: keeps the product, setup (RAM and flash) and limit tables, runs a small engine
// simulation, and answers the ECU wire protocol over TCP on 127.0.0.1. The Bluetooth stand-in reaches it the same way.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Ecu
{
    /// <summary>
    /// Requests and replies (every reply starts with the request's first byte):
    /// F0 → F0 + product table (49), F1 → F1 + real-time table (15), F2 → F2 + setup RAM (1794),
    /// F3 → F3 + limits (a min, max pair per setting, 318), [E6+p, index, value] sets RAM[256p + index],
    /// [chart opcode, chart bytes] replaces a chart in RAM, F7 copies RAM to flash, F8 + 1794 bytes loads RAM and flash
    /// and restarts, F9 + 12 bytes classifies. Unknown or incomplete requests get no reply.
    /// </summary>
    public class EcuServer
    {
        public const int ProductTableLength = 49;
        public const int SetupTableLength = 1794;
        public const byte DeviceStarted = 250;

        // Setup offset and length of the chart each graph-write opcode replaces.
        private static readonly Dictionary<byte, (int Offset, int Length)> Charts = new Dictionary<byte, (int Offset, int Length)>
        {
            [0xE4] = (256, 64), [0xE3] = (320, 32), [0xE2] = (352, 32), [0xE1] = (384, 32), [0xE0] = (416, 32),
            [0xDF] = (448, 32), [0xDE] = (480, 32), [0xDC] = (768, 150), [0xDB] = (918, 32), [0xDA] = (950, 32),
            [0xD9] = (982, 30), [0xD8] = (1012, 12), [0xD6] = (1280, 18), [0xD5] = (1298, 18), [0xD4] = (1316, 18),
            [0xD3] = (1334, 18), [0xD2] = (1352, 18), [0xD1] = (1370, 18), [0xD0] = (1388, 18), [0xCF] = (1406, 18),
            [0xCE] = (1424, 24), [0xCD] = (1448, 24), [0xCC] = (1472, 15), [0xC4] = (1487, 15), [0xCB] = (1502, 20),
            [0xCA] = (1522, 20), [0xC9] = (1542, 20), [0xC8] = (1562, 30),
        };

        // Settings (setup bytes 0..167) with no limit pair: idle pins, TPS divider, output pins, setup-save flag.
        private static readonly int[] SettingsWithoutLimits = { 33, 34, 111, 139, 140, 141, 142, 143, 158 };

        // Raw limits other than 0..255, by setting index.
        private static readonly Dictionary<int, (byte Min, byte Max)> Limits = new Dictionary<int, (byte Min, byte Max)>
        {
            [2] = (0, 2), [13] = (0, 6), [14] = (0, 4), [16] = (0, 250), [37] = (0, 3), [47] = (0, 30), [49] = (0, 1),
            [58] = (0, 3), [59] = (0, 4), [61] = (0, 70), [72] = (0, 4), [74] = (0, 1), [77] = (0, 2), [79] = (0, 1),
            [80] = (1, 12), [83] = (0, 70), [85] = (0, 1), [86] = (0, 4), [102] = (0, 2), [104] = (0, 1), [105] = (0, 1),
            [109] = (0, 4), [117] = (0, 1), [134] = (0, 1), [136] = (0, 1), [137] = (1, 10), [138] = (0, 1),
            [145] = (180, 220), [146] = (180, 220), [147] = (180, 220), [148] = (180, 220), [149] = (180, 220),
            [150] = (180, 220), [151] = (180, 220), [152] = (180, 220), [153] = (0, 8), [159] = (0, 3), [164] = (0, 30),
            [166] = (0, 250),
        };

        // Setup bytes 0..167 at start: a four-cylinder engine with its sensors fitted, every value inside its limits.
        private static readonly byte[] Settings =
        {
            10, 36, 1, 100,        //   0 timing sensor, gear teeth, coil type, injector ratio
            20, 1, 1, 1,           //   4 prime pulse, TPS / water / air sensor on
            2, 1, 45, 20,          //   8 lambda sensor on + graphs, MAP sensor on, lambda target volts, control %
            10, 0, 1, 70,          //  12 lambda samples, dual map off, POT on injector, fuel cut 7000 rpm
            70, 5, 15, 100,        //  16 fuel cut 0.70 bar, idle TPS, lambda low rpm 1500, lambda high load
            1, 1, 2, 10,           //  20 crank / cam sensors on, battery sensor on + graph, acc. pump MAP sensitivity
            50, 40, 10, 50,        //  24 acc. pump MAP 5.0 %, max 4000 rpm, TPS sensitivity, TPS 5.0 %
            40, 10, 10, 0,         //  28 acc. pump TPS max 4000 rpm, cam rpm resolutions, cam intake type
            0, 0, 0, 9,            //  32 cam exhaust type, idle pins, idle target 900 rpm
            20, 3, 10, 240,        //  36 idle start opening, acc. pump MAP & TPS, TPS offsets
            0, 0, 200, 20,         //  40 split fuel 2 and 4, max injection 20.0 ms, post start 2.0
            100, 2, 40, 10,        //  44 water calibration, tacho pulses, launch 4000 rpm, launch timing
            10, 0, 100, 0,         //  48 launch fuel, four stroke, air calibration, piston engine
            100, 10, 10, 20,       //  52 MAP calibration, idle open / close response, idle min close duty
            80, 0, 1, 0,           //  56 idle max open duty, split fuel 3, idle single, fuel tuning graph MAP
            30, 25, 40, 0,         //  60 timing split 3000 rpm, 2.5 bar MAP sensor, max timing, single throttle
            10, 80, 100, 50,       //  64 max trailing, micro fuel duty, ratio, time 5.0 ms
            20, 145, 30, 1,        //  68 manifold pressure limit 2.0, high temperature 105 C, lambda delay, sync tooth
            1, 0, 0, 0,            //  72 batch injection, map number, crank test mode off, TPS operation
            100, 0, 0, 0,          //  76 TPS gain, limiter type, auxiliary one, launch by clutch
            4, 80, 30, 25,         //  80 four cylinders, range 8000 rpm, coil charge high 3.0 ms, MAP scale 2.5 bar
            75, 0, 1, 40,          //  84 rpm limit 7500, shutdown type, coil pack, high temperature rpm 4000
            2, 50, 100, 10,        //  88 fuel pressure on + graph, fuel sensor 5.0 bar, calibration, sensitivity
            40, 0, 0, 128,         //  92 coil charge low 4.0 ms, split fuel 1, timing adjustment, VTEC TPS
            0, 0, 128, 20,         //  96 split fuel 5, auxiliary two, POT value, fuel safety pressure 2.0
            1, 1, 0, 0,            // 100 MAP sync tooth, altitude sensor on, micro fuel off, aspiration
            0, 0, 60, 5,           // 104 injector / timing realtime off, lambda high rpm 6000, fuel cut TPS
            100, 0, 0, 0,          // 108 altitude calibration, timing tuning graph, ECU code, TPS divider
            0, 5, 5, 1,            // 112 TPS calibration register, fuel / timing matrix 500 rpm, cam 1 input on
            1, 0, 10, 200,         // 116 cam 2 input on, narrow band lambda, fuel pump low / high
            2, 2, 0, 0,            // 120 acc. pump TPS / MAP strokes, sponsor counter, fuel offset
            60, 30, 128, 60,       // 124 VVTI cam 1 high / low rpm, TPS, cam 2 high rpm
            30, 128, 60, 30,       // 128 VVTI cam 2 low rpm, TPS, intake high / low rpm
            128, 50, 0, 30,        // 132 VVTI intake TPS, flat shift 100 ms, anti-lag off, anti-lag 3000 rpm
            0, 10, 1, 0,           // 136 single adjustment, 10 GP outputs, onboard MAP sensor, fuel pump pin
            0, 0, 0, 0,            // 140 micro fuel, cam 1, cam 2, intake flap pins
            0, 200, 200, 200,      // 144 rpm output pin, injector trims 100 %
            200, 200, 200, 200,    // 148
            200, 4, 0, 10,         // 152 injector trim 8, four trim injectors, POT divider, POT offset low
            240, 30, 0, 2,         // 156 POT offset high, low water rpm 3000, setup save, crank 36-2
            1, 10, 0, 0,           // 160 synchronizing tooth, launch recover delay, rapid fire, injection degrees
            10, 10, 50, 50,        // 164 anti-lag timing, fuel, MAP cut-off 0.50 bar, TPS cut-off
        };

        private readonly object gate = new object();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly byte[] product = new byte[ProductTableLength];
        private readonly byte[] ram = new byte[SetupTableLength];
        private readonly byte[] limits;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Random noise = new Random();
        private byte[] flash;
        private bool started = true;
        private byte errorCode;
        private TcpListener listener;

        public EcuServer()
        {
            product[0] = 1;                       // hardware release 1
            product[2] = 1;                       // product release: ECU (LIN_HYBRID)
            product[7] = 1;                       // firmware program
            product[8] = 1;                       // software version 1 ...
            product[9] = 0;                       // ... protocol version 0: a V1.0 device
            product[10] = 1;                      // firmware version
            product[12] = 1;                      // customer code 1
            new byte[] { 0, 12, 34, 56 }.CopyTo(product, 13);   // device serial number
            new byte[] { 0, 12, 34, 57 }.CopyTo(product, 17);   // board serial number
            Encoding.ASCII.GetBytes("ECU V1.0").CopyTo(product, 29);

            Settings.CopyTo(ram, 0);
            Encoding.ASCII.GetBytes("Demo car").CopyTo(ram, 170);
            Encoding.ASCII.GetBytes("Standard").CopyTo(ram, 185);
            Encoding.ASCII.GetBytes("1.6 16V").CopyTo(ram, 200);
            Fill(256, 64, i => 20 + 2 * i);                     // fuel load: 2.0 .. 14.6 ms
            Fill(320, 192, i => 100);                           // pressure compensation charts: 0 %
            Fill(512, 256, i => 100);                           // fuel matrix
            Fill(768, 150, i => Math.Min(10 + i / 4, 35));      // timing over rpm: 10 .. 35 degrees
            Fill(918, 64, i => 100);                            // manifold pressure timing: 0
            Fill(982, 30, i => 10);                             // trailing degrees
            Fill(1012, 12, i => 30);                            // fuel pressure set point 3.0 bar
            Fill(1024, 256, i => 20);                           // timing matrix
            Fill(1280, 36, i => 100);                           // water temperature fuel / timing: 0
            Fill(1316, 18, i => 50 - 2 * i);                    // prime pulse over water temperature
            Fill(1334, 36, i => 20);                            // acceleration enrichment over water temperature
            Fill(1370, 18, i => 30 - i);                        // start enrichment over water temperature
            Fill(1388, 84, i => 100);                           // air temperature and lambda charts: 0
            Fill(1472, 30, i => 36);                            // injection degrees 360
            Fill(1502, 90, i => 100);                           // TPS, charge voltage, fuel pressure charts: 0
            for (int n = 1; n <= 10; n++)
            {
                ram[1606 + 4 * (n - 1)] = (byte)n;              // GP output n on driver pin n, not used yet
            }
            flash = (byte[])ram.Clone();

            var pairs = new List<byte>();
            for (int i = 0; i < Settings.Length; i++)
            {
                if (Array.IndexOf(SettingsWithoutLimits, i) < 0)
                {
                    (byte min, byte max) = Limits.TryGetValue(i, out var limit) ? limit : ((byte)0, (byte)255);
                    pairs.Add(min);
                    pairs.Add(max);
                }
            }
            limits = pairs.ToArray();
        }

        /// <summary>Credits (hardware class) in the product table; 0 unless set here.</summary>
        public int Credits
        {
            get { lock (gate) return product[3]; }
            set { lock (gate) product[3] = (byte)Math.Clamp(value, 0, 255); }
        }

        public byte[] ProductTable
        {
            get { lock (gate) return (byte[])product.Clone(); }
        }

        public byte[] SetupRam
        {
            get { lock (gate) return (byte[])ram.Clone(); }
        }

        public byte[] SetupFlash
        {
            get { lock (gate) return (byte[])flash.Clone(); }
        }

        /// <summary>Status or error code the real-time table reports from now on (0 = none).</summary>
        public void ReportError(byte code)
        {
            lock (gate) errorCode = code;
        }

        /// <summary>Gives a setting other raw limits, as another device's limit table holds them.</summary>
        public void SetLimit(int setting, byte min, byte max)
        {
            int pair = Enumerable.Range(0, setting).Count(i => Array.IndexOf(SettingsWithoutLimits, i) < 0);
            lock (gate)
            {
                limits[2 * pair] = min;
                limits[2 * pair + 1] = max;
            }
        }

        /// <summary>Listens on 127.0.0.1 at the port (0 = any free port) and returns the port.</summary>
        public int Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener?.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.Close();
                }
                clients.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    lock (clients) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        // One request after the other on this connection.
        private void Serve(TcpClient client)
        {
            Socket socket = client.Client;
            try
            {
                var first = new byte[1];
                while (socket.Receive(first) == 1)
                {
                    int length = RequestLength(first[0]);
                    if (length == 0)
                    {
                        Discard(socket, 0);
                        continue;
                    }
                    var request = new byte[length];
                    request[0] = first[0];
                    if (!ReceiveRest(socket, request))
                    {
                        continue;
                    }
                    if (Charts.ContainsKey(request[0]))
                    {
                        Discard(socket, 20);   // a chart frame padded beyond the chart: the rest belongs to it
                    }
                    byte[] reply = Handle(request);
                    if (reply != null)
                    {
                        socket.Send(reply);
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
            finally
            {
                lock (clients) clients.Remove(client);
                client.Close();
            }
        }

        private static int RequestLength(byte code)
        {
            if (code >= 0xF0 && code <= 0xF3 || code == 0xF7)
            {
                return 1;
            }
            if (code >= 0xE6 && code <= 0xEC)
            {
                return 3;
            }
            if (code == 0xF8)
            {
                return 1 + SetupTableLength;
            }
            if (code == 0xF9)
            {
                return 13;
            }
            return Charts.TryGetValue(code, out var chart) ? 1 + chart.Length : 0;
        }

        // Waits briefly for the rest of a request that is still arriving; false if it does not come.
        private static bool ReceiveRest(Socket socket, byte[] request)
        {
            long deadline = Environment.TickCount64 + 500;
            int received = 1;
            while (received < request.Length)
            {
                long left = deadline - Environment.TickCount64;
                if (left <= 0 || !socket.Poll((int)left * 1000, SelectMode.SelectRead))
                {
                    return false;
                }
                int count = socket.Receive(request, received, request.Length - received, SocketFlags.None);
                if (count == 0)
                {
                    return false;
                }
                received += count;
            }
            return true;
        }

        private static void Discard(Socket socket, int waitMs)
        {
            var scrap = new byte[4096];
            while (socket.Poll(waitMs * 1000, SelectMode.SelectRead) && socket.Available > 0)
            {
                socket.Receive(scrap);
            }
        }

        private byte[] Handle(byte[] request)
        {
            byte code = request[0];
            lock (gate)
            {
                switch (code)
                {
                    case 0xF0: return Reply(code, product);
                    case 0xF1: return Reply(code, RealTimeTable());
                    case 0xF2: return Reply(code, ram);
                    case 0xF3: return Reply(code, limits);
                    case 0xF7:
                        flash = (byte[])ram.Clone();
                        break;
                    case 0xF8:
                        Array.Copy(request, 1, ram, 0, SetupTableLength);
                        flash = (byte[])ram.Clone();
                        started = true;
                        break;
                    case 0xF9:
                        if (!Classify(request))
                        {
                            return null;
                        }
                        break;
                    default:
                        if (code >= 0xE6 && code <= 0xEC)
                        {
                            ram[256 * (code - 0xE6) + request[1]] = request[2];
                        }
                        else
                        {
                            Array.Copy(request, 1, ram, Charts[code].Offset, Charts[code].Length);
                        }
                        break;
                }
                return new[] { code };
            }
        }

        // [F9, product release, hardware class, firmware type lock, firmware number lock, customer code high, low,
        // hardware release low, high, serial 3..0]: applied when the serial is this device's. The hardware class is
        // not taken over: credits come only from Credits.
        private bool Classify(byte[] request)
        {
            for (int i = 0; i < 4; i++)
            {
                if (request[9 + i] != product[13 + i])
                {
                    return false;
                }
            }
            product[2] = request[1];
            product[4] = request[3];
            product[5] = request[4];
            product[11] = request[5];
            product[12] = request[6];
            product[0] = request[7];
            product[1] = request[8];
            return true;
        }

        // The engine idles and revs gently, warms up, and the table is encoded as the app decodes it.
        private byte[] RealTimeTable()
        {
            double t = clock.Elapsed.TotalSeconds;
            double wave = Math.Sin(t * 0.8);
            double mapScaleBar = ram[83] / 10.0;
            double fuelSensorBar = ram[89] / 10.0;
            var data = new byte[15];
            data[0] = Raw((950 + 250 * wave + noise.Next(-30, 31)) / 100);             // rpm / 100
            data[1] = Raw(mapScaleBar > 0 ? (0.35 + 0.08 * wave) / mapScaleBar * 255 : 0); // MAP of its scale
            data[2] = Raw((4 + 2 * wave) * 2.55);                                      // TPS %
            data[3] = Raw(100 + 5 * Math.Sin(t * 1.7));                                // lambda
            data[4] = Raw(Math.Min(85, 20 + t / 2) + 40);                              // water C + 40
            data[5] = Raw(25 + Math.Sin(t * 0.1) + 40);                                // air C + 40
            data[6] = 128;                                                             // POT
            data[7] = Raw((13.8 + 0.2 * Math.Sin(t * 0.3)) * 10);                      // battery V * 10
            data[8] = Raw((2.5 + 0.5 * wave) * 10);                                    // injector ms * 10
            data[9] = started ? DeviceStarted : errorCode;                             // status / error code
            data[10] = Raw(1.01 * 231.81);                                             // altitude bar
            data[11] = Raw(fuelSensorBar > 0 ? 3.0 / fuelSensorBar * 255 : 0);         // fuel pressure of its scale
            data[12] = Raw(12 + 3 * wave);                                             // timing degrees
            started = false;
            return data;
        }

        private void Fill(int offset, int length, Func<int, int> value)
        {
            for (int i = 0; i < length; i++)
            {
                ram[offset + i] = (byte)value(i);
            }
        }

        private static byte Raw(double value)
        {
            return (byte)Math.Clamp(Math.Round(value), 0, 255);
        }

        private static byte[] Reply(byte code, byte[] table)
        {
            var reply = new byte[1 + table.Length];
            reply[0] = code;
            table.CopyTo(reply, 1);
            return reply;
        }
    }
}
