using System;
using System.IO;
using System.Reflection;
using System.Text;
using Ecu;
using Portal;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyApp.Tests
{
    // Starts the app on the text host as a user starts it, with the ECU and portal stand-ins on free loopback ports
    // and a fresh home folder (application properties, saved maps). Connecting needs the credits a test sets itself.
    public sealed class AppDriver : IDisposable
    {
        public const string BluetoothName = "ECU BT";

        public EcuServer Ecu { get; } = new EcuServer();
        public PortalServer Portal { get; } = new PortalServer();
        public TextHost Host { get; private set; }
        public string Home { get; }

        public AppDriver(string home = null)
        {
            // .NET Core has no code page 1252 until this provider is registered, and WriteMapFile
            // needs it.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Home = home ?? Directory.CreateTempSubdirectory("myapp").FullName;
            // The ECU starts first because its port goes into the environment below.
            int ecuPort = StartEcu();
            // The environment is process-wide and the app reads it when it starts, so it is set
            // before TextHost.Start. This is also why test parallelization is off for the
            // assembly.
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("ECU_WIFI_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("ECU_WIFI_PORT", ecuPort.ToString());
            Environment.SetEnvironmentVariable("BLUETOOTH_BONDED_DEVICES", BluetoothName + "=127.0.0.1:" + ecuPort);
            // Start() with no port takes any free loopback port.
            Environment.SetEnvironmentVariable("PORTAL_URL", "http://127.0.0.1:" + Portal.Start() + "/");
            Host = TextHost.Start(() => new App());
        }

        // The app reads the Wi-Fi port as a 16-bit number, so the ECU stand-in gets a free port below 32768.
        int StartEcu()
        {
            var random = new Random();
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // Next's upper bound is exclusive, so ports run from 20000 to 31999. A port in
                    // use is retried 50 times, and the 51st SocketException reaches the caller.
                    return Ecu.Start(random.Next(20000, 32000));
                }
                catch (System.Net.Sockets.SocketException) when (attempt < 50)
                {
                }
            }
        }

        public void Do(params string[] lines)
        {
            foreach (var line in lines)
                Host.Execute(line);
        }

        public void WaitFor(Func<bool> condition, string what, int timeoutMs = 15000) =>
            Assert.True(Host.WaitFor(condition, timeoutMs), "timed out waiting for " + what + "\n" + Host.Screen);

        public T Page<T>() where T : Page
        {
            // Returns only once the page on top is a T, and fails after the 15-second default.
            WaitFor(() => Host.CurrentPage is T, typeof(T).Name);
            return (T)Host.CurrentPage;
        }

        // A named element of the page on top: the field the page's view assigns.
        public T Find<T>(string name) where T : class
        {
            var page = Host.CurrentPage;
            // Walks the base types, because GetField with NonPublic does not find private fields
            // declared on a base class.
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return Host.Invoke(() => (T)field.GetValue(page));
            }
            // Thrown at once, without waiting, when no type in the chain declares the field.
            throw new ArgumentException(name + " is not an element of " + page.GetType().Name);
        }

        // Waits for a dialog and answers it as the user would.
        public void Answer(string text)
        {
            // Answers whatever dialog is pending, whatever it says. Reply also checks the text.
            WaitFor(() => Host.PendingDialog != null, "a dialog");
            Do("answer " + text);
        }

        // Waits until the dialog on top says text, then answers it.
        public void Reply(string text, string answer)
        {
            WaitFor(() => Host.PendingDialog?.Contains(text) == true, "the dialog '" + text + "'");
            Do("answer " + answer);
        }

        /// <summary>
        /// Searches every entry of Host.Dialogs, not only the pending dialog.
        /// </summary>
        public bool Shown(string text) => System.Linq.Enumerable.Any(Host.Dialogs, dialog => dialog.Contains(text));

        // Connect over Wi-Fi from the connect screen, as a user does; MainPage opens, and its poll loop has read the
        // device's first real-time table (a change made before it would meet the device's start status).
        public Views.MainPage ConnectWifi(int credits = 1)
        {
            Ecu.Credits = credits;
            // Picker index 1 is Wi-Fi. Credits are set before the tap because the device's credits
            // are checked while connecting.
            Do("pick connectionMethodPicker 1", "tap connectButton");
            var main = Page<Views.MainPage>();
            var vm = Host.Invoke(() => (ViewModels.BaseViewModel)main.BindingContext);
            WaitFor(() => vm.RealtimeErrorList.Count > 0, "the first real-time table");
            return main;
        }

        // Taps a menu item of MainPage (or any named element) and waits for the page it opens.
        public T Open<T>(string name) where T : Page
        {
            Do("tap " + name);
            return Page<T>();
        }

        // The ECU stand-in's setup RAM as the app reads it.
        public Models.SetupTable EcuSetup() => Helpers.DeviceHelper.ReadSetupTableFromByteArray(Ecu.SetupRam);

        // Waits until the poll loop has sent the write that puts value at index of the ECU stand-in's setup RAM.
        public void WaitForEcu(int index, int value) =>
            WaitFor(() => Ecu.SetupRam[index] == value, "setup byte " + index + " = " + value + " on the ECU (is " + Ecu.SetupRam[index] + ")");

        // Sends a request to the ECU stand-in as another tool on the bench would, and returns its reply.
        public byte[] EcuRequest(params byte[] request)
        {
            using var socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp) { ReceiveTimeout = 2000 };
            // The port comes from the environment, so this reaches the ECU of the AppDriver
            // started last.
            socket.Connect(System.Net.IPAddress.Loopback, int.Parse(Environment.GetEnvironmentVariable("ECU_WIFI_PORT")));
            socket.Send(request);
            var reply = new byte[4096];
            // Returns only what the first Receive brings, at most 4096 bytes. If there is no reply
            // within 2 seconds, Receive throws SocketException.
            return reply[..socket.Receive(reply)];
        }

        // A map file as MainPage's saveFile writes it, from the ECU stand-in's tables with the given changes.
        public string WriteMapFile(string fileName, Action<byte[]> setup = null, Action<byte[]> product = null)
        {
            var productTable = Ecu.ProductTable;
            var setupTable = Ecu.SetupRam;
            product?.Invoke(productTable);
            setup?.Invoke(setupTable);
            // Code page 1252 writes each table byte as exactly one character.
            var encoding = Encoding.GetEncoding(1252);
            var path = Path.Combine(Home, fileName);
            File.WriteAllText(path, "<product>" + encoding.GetString(productTable) + "</product>\n<setup>" + encoding.GetString(setupTable)
                + "</setup>\n<limits></limits>\n<application>Android</application>\n<version>V1.0</version>\n<datetime>20260101120000</datetime>", encoding);
            return path;
        }

        public void Dispose()
        {
            // Runs only while the app is still running. The field is looked up by name, and the ?.
            // skips the set when MainPage has no such field.
            if (!Host.Ended)
                foreach (var page in Host.Invoke(() => Application.Current.MainPage.Navigation.NavigationStack))
                    if (page is Views.MainPage)
                        typeof(Views.MainPage).GetField("ClosingApplication", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(page, true);
            Host.Stop();
            Ecu.Stop();
            Portal.Stop();
            System.Threading.Thread.Sleep(200);
        }
    }
}
