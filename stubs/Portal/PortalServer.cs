// Stand-in for the maker's licence portal: answers over HTTP on 127.0.0.1 and refuses every device.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Portal
{
    /// <summary>
    /// GET api/devices/details?serialNo=..&amp;hardwareTypeID=.. → the device's record: not mobile capable, no forced
    /// classification. POST api/devices/classify?deviceID=..&amp;serialNo=.. → Success false. Anything else → 404.
    /// </summary>
    public class PortalServer
    {
        private HttpListener listener;

        /// <summary>Listens on 127.0.0.1 at the port (0 = any free port) and returns the port.</summary>
        public int Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            return port;
        }

        public void Stop()
        {
            listener?.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (HttpListenerException)
                {
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            object answer = null;
            if (request.HttpMethod == "GET" && path == "/api/devices/details")
            {
                answer = new
                {
                    DeviceID = 0,
                    SerialNo = request.QueryString["serialNo"] ?? "",
                    HardwareReleaseTypeID = int.TryParse(request.QueryString["hardwareTypeID"], out int hardware) ? hardware : 0,
                    MobileCapable = false,
                    ForceAllowClassification = false,
                };
            }
            else if (request.HttpMethod == "POST" && path == "/api/devices/classify")
            {
                answer = new { Success = false, Value = 0 };
            }

            using (HttpListenerResponse response = context.Response)
            {
                response.StatusCode = answer == null ? 404 : 200;
                response.ContentType = "application/json";
                byte[] body = Encoding.UTF8.GetBytes(answer == null ? "{}" : JsonSerializer.Serialize(answer));
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
