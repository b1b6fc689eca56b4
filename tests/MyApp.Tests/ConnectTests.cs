using MyApp.Models;
using MyApp.Views;
using Xamarin.Forms;
using Xunit;

namespace MyApp.Tests
{
    // The start and the connect screen's jobs.
    public class ConnectTests
    {
        [Fact]
        public void StartShowsTheConnectScreen()
        {
            using var app = new AppDriver();
            app.Page<ConnectPage>();
            var screen = app.Host.Screen;
            Assert.Contains("AltaRen ECU V1.0.1 Android", screen);
            Assert.Contains("Refresh Paired Devices List", screen);
            Assert.Contains("Open Offline Map", screen);
            Assert.Contains("Terms and Conditions", screen);
            // The application property is read through Invoke, on the host's UI thread, right
            // after start.
            Assert.Equal(1, app.Host.Invoke(() => Application.Current.Properties["MaxPollErrorCount"]));
        }

        [Fact]
        public void ConnectOverWifiReadsTheTablesAndOpensMainPage()
        {
            using var app = new AppDriver();
            // ConnectWifi sets one credit, so no portal dialog comes up, and it returns once the
            // first real-time table has been read.
            app.ConnectWifi();
            var device = App.SharedConnectedDevice;
            Assert.False(device.IsBluetooth);
            Assert.Equal(1, device.ProductDetails.Credits);
            Assert.NotNull(device.SetupTableData);
            Assert.Equal(318, device.LimitTableByteArray.Length);
            Assert.Equal("Wifi", app.Host.Invoke(() => Application.Current.Properties["LastConnectedDevice"]));
        }

        [Fact]
        public void ConnectOverBluetoothSelectsTheLastUsedDevice()
        {
            // Both drivers share this home folder, so the second start finds the properties the
            // first run stored.
            var home = System.IO.Directory.CreateTempSubdirectory("myapp").FullName;
            using (var first = new AppDriver(home))
            {
                first.Ecu.Credits = 1;
                System.Environment.SetEnvironmentVariable("BLUETOOTH_BONDED_DEVICES", "Other=127.0.0.1:9;" + AppDriver.BluetoothName + "=127.0.0.1:" + System.Environment.GetEnvironmentVariable("ECU_WIFI_PORT"));
                first.Do("tap scanButton");
                first.Answer("Ok");
                first.Do("pick bluetoothDevicesPicker 1", "tap connectButton");
                first.Page<MainPage>();
                Assert.True(App.SharedConnectedDevice.IsBluetooth);
                Assert.NotNull(App.SharedConnectedDevice.SetupTableData);
            }
            using var second = new AppDriver(home);
            System.Environment.SetEnvironmentVariable("BLUETOOTH_BONDED_DEVICES", "Other=127.0.0.1:9;" + AppDriver.BluetoothName + "=127.0.0.1:" + System.Environment.GetEnvironmentVariable("ECU_WIFI_PORT"));
            second.Do("tap scanButton");
            second.Answer("Ok");
            // No pick was made in this run, so index 1 and an enabled connect button show the
            // device used last was selected.
            Assert.Equal(1, second.Find<Picker>("bluetoothDevicesPicker").SelectedIndex);
            Assert.True(second.Find<Button>("connectButton").IsEnabled);
        }

        [Fact]
        public void ConnectChecksTheDevice()
        {
            using var app = new AppDriver();
            System.Environment.SetEnvironmentVariable("BLUETOOTH_BONDED_DEVICES", "");
            app.Do("tap scanButton");
            app.WaitFor(() => app.Find<Label>("informationLabel").Text.StartsWith("No new paired bluetooth devices"), "no bonded device message");

            app.Ecu.Credits = 1;
            app.EcuRequest(0xE6, 237, 9);
            app.Do("pick connectionMethodPicker 1", "tap connectButton");
            app.WaitFor(() => app.Shown("Locked Device"), "the locked device alert");
            app.Do("answer Close");

            app.Ecu.Stop();
            app.Do("tap connectButton");
            app.WaitFor(() => app.Find<Label>("informationLabel").Text == "Connection failed. Please try again.", "connection failed");
        }

        [Fact]
        public void ZeroCreditsAskThePortalWhichRefuses()
        {
            using var app = new AppDriver();
            const string refused = "The device(000 012 034 056) is not enabled for mobile use. Please contact your service provider.";
            // No credits are set, so connecting asks about the portal; even Cancel ends with the
            // refusal text.
            app.Do("pick connectionMethodPicker 1", "tap connectButton");
            app.Answer("Cancel");
            app.WaitFor(() => app.Find<Label>("informationLabel").Text == refused, "refusal after cancel");
            Assert.Contains(app.Host.Dialogs, d => d.Contains("Portal Confirmation"));

            // Clearing the label keeps the next wait from passing on the refusal left by the first
            // attempt.
            app.Host.Invoke(() => app.Find<Label>("informationLabel").Text = "");
            app.Do("tap connectButton");
            app.Answer("Confirm");
            app.WaitFor(() => app.Find<Label>("informationLabel").Text == refused, "the portal's refusal");
            Assert.IsType<ConnectPage>(app.Host.CurrentPage);
        }

        [Fact]
        public void OpenOfflineMapNeedsAnEzecuFile()
        {
            using var app = new AppDriver();
            // The content is a valid map, so only the .txt name can cause the rejection.
            var wrong = app.WriteMapFile("map.txt");
            app.Do("tap fileButton");
            app.Answer(wrong);
            app.WaitFor(() => app.Shown("Please ensure that you are opening a valid .ezecu file"), "the file error");
            app.Do("answer Close");

            app.EcuRequest(0xE6, 80, 6);
            var map = app.WriteMapFile("map.ezecu");
            app.Do("tap fileButton");
            app.Answer(map);
            app.Page<MainPage>();
            var device = App.SharedConnectedDevice;
            Assert.Null(device.btSocket);
            Assert.Null(device.wifiSocket);
            // The loaded setup model, turned back into bytes, equals the setup RAM the file was
            // written from.
            Assert.Equal(app.Ecu.SetupRam, Helpers.DeviceHelper.CreateSetupTableByteArray(device.SetupTableData, true));
            // The file's limits element is empty, so the device gets a LimitTable with default
            // values.
            Assert.Equal(new LimitTable().TimingSensorMax, device.LimitTableData.TimingSensorMax);
        }

        [Fact]
        public void BluetoothConnectsAfterAnOfflineMap()
        {
            using var app = new AppDriver();
            app.Ecu.Credits = 1;
            app.Do("tap fileButton");
            app.Answer(app.WriteMapFile("map.ezecu"));
            app.Page<MainPage>();
            app.Do("back");
            // Back from an offline MainPage asks for an action, and Disconnect returns to the
            // connect screen.
            app.Reply("Please select an action?", "Disconnect");
            app.Page<ConnectPage>();
            app.Do("pick bluetoothDevicesPicker 0", "tap connectButton");
            app.Page<MainPage>();
            Assert.True(App.SharedConnectedDevice.IsBluetooth);
        }

        [Fact]
        public void SettingsTermsAndExit()
        {
            using var app = new AppDriver();
            app.Do("tap settingsButton");
            app.Page<SettingsPage>();
            app.Do("back");
            app.Do("tap termsButton");
            app.Page<TermsConditionsPage>();
            Assert.Contains("not part of this source", app.Find<Label>("termsLabel").Text);
            app.Do("back");
            app.Page<ConnectPage>();
            app.Do("back");
            // Yes ends the app, and the host must report Ended within five seconds.
            app.Reply("Are you sure you want to exit the application?", "Yes");
            Assert.True(System.Threading.SpinWait.SpinUntil(() => app.Host.Ended, 5000), "the app did not end");
        }
    }
}
