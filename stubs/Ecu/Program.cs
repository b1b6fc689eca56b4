// Stand-in for the ECU device: starts the ECU stand-in on 127.0.0.1 (port from the first argument, default 8882).
using System;
using System.Threading;

namespace Ecu
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8882;
            var ecu = new EcuServer();
            port = ecu.Start(port);
            Console.WriteLine("ECU stand-in listening on 127.0.0.1:" + port + " (Ctrl+C stops it)");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            ecu.Stop();
        }
    }
}
