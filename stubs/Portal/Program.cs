// Stand-in for the maker's licence portal: starts the portal stand-in on 127.0.0.1 (port from the first argument, default 8890).
using System;
using System.Threading;

namespace Portal
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8890;
            var portal = new PortalServer();
            port = portal.Start(port);
            Console.WriteLine("Portal stand-in listening on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            portal.Stop();
        }
    }
}
