using System;
using System.IO;
using System.Reflection;
using System.Text;
using MyApp.ViewModels;
using MyApp.Views;
using MyApp.Views.Features;
using MyApp.Views.Sensors;
using Xamarin.Forms;
using Xunit;

namespace MyApp.Tests
{
    // MainPage's own jobs: polling, the write queue, flash write, the map jobs, reconnect and exit.
    public class MainPageTests
    {
        const int FlatShiftDelay = 133, Cylinders = 80, WaterSensorMode = 6, FuelCutVacuum = 16, LaunchTiming = 47;

        [Fact]
        public void PollingShowsTheRealTimeValuesTheErrorsAndALostDevice()
        {
            using var app = new AppDriver();
            var vm = Connect(app);
            // Live readings are checked within a range, while POT, Altitude and FuelPressure must
            // match exactly.
            Assert.InRange(vm.RPM, 6, 13);
            Assert.InRange(vm.MapSensor, 0.25, 0.45);
            Assert.InRange(vm.BatteryVolts, 13.5, 14.1);
            Assert.InRange(vm.AirTemperature, 23, 27);
            Assert.Equal(50, vm.POT);
            Assert.Equal(1.01, vm.Altitude);
            Assert.Equal(3.0, vm.FuelPressure);
            // Right after connecting, the newest entry at index 0 is the device's start report.
            Assert.Equal("Device started", vm.RealtimeErrorList[0].Description);

            // A reported code goes to the top of the list, together with its description and
            // warning icon.
            app.Ecu.ReportError(14);
            app.WaitFor(() => vm.RealtimeErrorList[0].Code == 14, "error 14 in the list");
            Assert.Equal("Battery low voltage limit reached", vm.RealtimeErrorList[0].Description);
            Assert.Equal("icon_warning.png", vm.RealtimeErrorList[0].ImageSource);

            app.Ecu.Stop();
            app.WaitFor(() => vm.IconIndicator == "gif_disconnected.gif" && vm.ShowLoadingIndicator, "the lost device");
            Assert.Equal("icon_unplugged.png", vm.DeviceConnectionImage);
            Assert.Equal("Connection lost, attempting reconnect...", app.Find<Label>("loadingMessageLabel").Text);
            Assert.True(app.Find<Button>("offlineModeButton").IsVisible);
            Assert.True(app.Find<Button>("exitButton").IsVisible);
        }

        [Fact]
        public void APageChangeIsQueuedAndSentByThePollLoop()
        {
            using var app = new AppDriver();
            var vm = Connect(app);
            app.Open<FlatShiftPage>("flatShiftMenuItem");
            // A stepper value of 140 is stored as 70. The icon must show pending before the poll
            // loop has sent the write.
            app.Do("set flatShiftDelayNumericUpDown 140");
            Assert.Equal("gif_pending.gif", vm.IconIndicator);
            app.WaitForEcu(FlatShiftDelay, 70);
            // The queued write reaches RAM only; flash keeps its earlier 50.
            Assert.Equal(50, app.Ecu.SetupFlash[FlatShiftDelay]);
        }

        [Fact]
        public void FlashWriteFromTheTitleBarCommitsTheRamToFlash()
        {
            using var app = new AppDriver();
            var vm = Connect(app);
            app.Open<FlatShiftPage>("flatShiftMenuItem");
            app.Do("set flatShiftDelayNumericUpDown 140");
            app.WaitForEcu(FlatShiftDelay, 70);
            app.Do("back");
            app.Open<RetardPage>("retardMenuItem");
            // Tapped on another page, the title bar's status icon must still commit RAM to flash,
            // so flash reads 70.
            app.Do("tap connectionStatusImage");
            app.WaitFor(() => app.Ecu.SetupFlash[FlatShiftDelay] == 70, "the flash write");
            app.WaitFor(() => vm.IconIndicator == "gif_connected.gif" && !vm.ShowLoadingIndicator, "the connected icon");

            app.Do("back", "tap openFileImage");
            // Opening a file makes the map offline, so the status icon now says no device is
            // connected.
            app.Answer(app.WriteMapFile("map.ezecu", setup => setup[Cylinders] = 6));
            app.WaitFor(() => vm.OfflineMap, "the offline map");
            app.Do("tap connectionStatusImage");
            app.Reply("No device is connected. Please connect a device and try again", "OK");
            app.Do("tap deviceConnectionImage");
            // Download To Device must write the file's cylinder byte 6 to both flash and RAM and
            // end the offline state.
            app.Reply("What action do you want to perform?", "Download To Device");
            app.WaitFor(() => app.Ecu.SetupFlash[Cylinders] == 6 && app.Ecu.SetupRam[Cylinders] == 6, "the map written to the device");
            app.WaitFor(() => !vm.OfflineMap && !vm.ShowLoadingIndicator, "the map no longer offline");
        }

        [Fact]
        public void UploadAndCloneFromTheActionSheet()
        {
            using var app = new AppDriver();
            Connect(app);
            app.Open<FlatShiftPage>("flatShiftMenuItem");
            app.Do("set flatShiftDelayNumericUpDown 140");
            app.WaitForEcu(FlatShiftDelay, 70);
            app.EcuRequest(0xE6, FlatShiftDelay, 60);   // the device restarts with a map of its own
            app.Ecu.ReportError(250);
            app.Reply("What action do you want to perform?", "Upload to Phone");
            app.Reply("Device data uploaded to PC successfully!", "OK");
            app.Reply("Map Data Integrity", "Ok");
            // Upload must take the device's 60. The stepper shows it as 120, twice the stored
            // byte, like 140 and 70 above.
            Assert.Equal(60, App.SharedConnectedDevice.SetupTableData.FlatShiftDelay);
            app.WaitFor(() => app.Find<Stepper>("flatShiftDelayNumericUpDown").Value == 120, "the page rebuilt from the upload");

            // A map with bytes 236 to 238 set; the clone must write its cylinder byte but leave
            // those three at 0 on the device.
            var map = app.WriteMapFile("locked.ezecu", setup => { setup[Cylinders] = 6; setup[236] = 1; setup[237] = 2; setup[238] = 3; });
            app.Do("back", "tap openFileImage");
            app.Answer(map);
            app.WaitFor(() => App.SharedConnectedDevice.wifiSocket == null, "the offline map");
            app.Do("tap deviceConnectionImage");
            app.Reply("What action do you want to perform?", "Clone Device");
            app.Reply("WARNING: Device Clone", "Clone");
            app.WaitFor(() => app.Shown("Clone map was successful."), "the clone");
            Assert.Equal(new byte[] { 6, 0, 0, 0 }, new[] { app.Ecu.SetupFlash[Cylinders], app.Ecu.SetupFlash[236], app.Ecu.SetupFlash[237], app.Ecu.SetupFlash[238] });
            // After the clone, RAM and flash must hold the same bytes.
            Assert.Equal(app.Ecu.SetupFlash, app.Ecu.SetupRam);
        }

        [Fact]
        public void SaveTheMapToAFileAndOpenItAgain()
        {
            using var app = new AppDriver();
            var vm = Connect(app);
            app.Do("tap saveFileImage");
            // An empty name saves nothing: the later check finds only car.ezecu in the documents
            // folder.
            app.Reply("Please enter a file name", "");
            app.Do("tap saveFileImage");
            app.Reply("Please enter a file name", "car");
            app.Reply("Your map file was saved successfully", "OK");
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var saved = Path.Combine(documents, "car.ezecu");
            Assert.Equal(new[] { saved }, Directory.GetFiles(documents, "*.ezecu"));
            // The saved file holds the limit table's bytes as code page 1252 text between limits
            // tags.
            Assert.Contains("<limits>" + Encoding.GetEncoding(1252).GetString(App.SharedConnectedDevice.LimitTableByteArray) + "</limits>", File.ReadAllText(saved, Encoding.GetEncoding(1252)));

            app.Open<FlatShiftPage>("flatShiftMenuItem");
            app.Do("set flatShiftDelayNumericUpDown 140");
            app.Do("back", "tap openFileImage");
            // Closing the file picker without a choice keeps the connection, so the queued 70 is
            // still sent and the map stays online.
            app.Do("answer");
            app.WaitForEcu(FlatShiftDelay, 70);
            Assert.False(vm.OfflineMap);
            app.Do("tap openFileImage");
            app.Answer(saved);
            app.WaitFor(() => vm.OfflineMap, "the opened map");
            var device = App.SharedConnectedDevice;
            Assert.Null(device.wifiSocket);
            Assert.Equal(50, device.SetupTableData.FlatShiftDelay);
            Assert.Equal(app.Ecu.ProductTable, Helpers.DeviceHelper.CreateProductByteArray(device.ProductDetails));
            Assert.Equal(app.Ecu.SetupFlash, Helpers.DeviceHelper.CreateSetupTableByteArray(device.SetupTableData, true));
            Assert.True(app.Find<Image>("deviceConnectionImage").IsVisible);
        }

        [Fact]
        public void ReconnectOfflineModeDisconnectAndExit()
        {
            using var app = new AppDriver();
            var vm = Connect(app);
            app.Ecu.Stop();
            app.WaitFor(() => vm.LoadingIndicatorMessage == "Connection lost, attempting reconnect...", "the lost device");
            // A restart while the lost-device message shows must reconnect on its own. A new error
            // code then proves that polling resumed.
            RestartEcu(app);
            app.WaitFor(() => !vm.ShowLoadingIndicator && vm.IconIndicator == "gif_connected.gif", "the automatic reconnect");
            app.Ecu.ReportError(14);
            app.WaitFor(() => vm.RealtimeErrorList[0].Code == 14, "polling again");

            app.Ecu.Stop();
            // On the second loss, the test waits for the reconnect prompt, where offline mode
            // closes the socket and shows the device icon.
            app.WaitFor(() => vm.ShowOptionsButtons && vm.ShowLoadingIndicator, "the reconnect prompt");
            app.Do("tap offlineModeButton");
            Assert.Null(App.SharedConnectedDevice.wifiSocket);
            Assert.True(app.Find<Image>("deviceConnectionImage").IsVisible);
            RestartEcu(app);
            // Tapping the device icon after a restart must reconnect and hide the icon.
            app.Do("tap deviceConnectionImage");
            app.WaitFor(() => vm.IconIndicator == "gif_connected.gif" && !app.Find<Image>("deviceConnectionImage").IsVisible, "the reconnect from the device icon");

            app.Do("tap exitImage");
            // Disconnect returns to ConnectPage. After a new connection, back with Exit must end
            // the host within 5000 ms.
            app.Reply("Please select an action?", "Disconnect");
            app.Page<ConnectPage>();
            app.ConnectWifi();
            app.Do("back");
            app.Reply("Please select an action?", "Exit");
            Assert.True(System.Threading.SpinWait.SpinUntil(() => app.Host.Ended, 5000), "the app did not end");
        }

        [Fact]
        public void LimitChecksClampTheValuesAndSayWhich()
        {
            using var app = new AppDriver();
            Connect(app);
            // A cylinder byte of 20, followed by code 27, must be clamped to 12, and the alert
            // must list one limit and no second one.
            app.EcuRequest(0xE6, Cylinders, 20);
            app.Ecu.ReportError(27);
            app.WaitForEcu(Cylinders, 12);
            app.WaitFor(() => app.Shown("Limits Alert - The following limits was detected on the device:"), "the limits alert");
            Assert.Contains(app.Host.Dialogs, d => d.Contains("1. Cylinders maximum") && !d.Contains("2."));
            Assert.Equal(12, App.SharedConnectedDevice.SetupTableData.CylindersType);
        }

        [Fact]
        public void LimitChecksWriteTheClampInTheSettingsUnits()
        {
            using var app = new AppDriver();
            app.Ecu.SetLimit(FuelCutVacuum, 0, 100);   // 0 .. 1.00 bar
            app.Ecu.SetLimit(LaunchTiming, 0, 20);     // 0 .. 20 degrees, held 30 above them
            Connect(app);
            // A value of 200 is above the 100 limit, so it must be clamped to 100.
            app.EcuRequest(0xE6, FuelCutVacuum, 200);
            app.Ecu.ReportError(27);
            app.WaitForEcu(FuelCutVacuum, 100);
            // Launch timing was not written by the test, yet it is clamped too. The stored 10
            // minus 30 gives -20 degrees, below the 0 limit, so 0 degrees is written back as 30.
            app.WaitForEcu(LaunchTiming, 30);          // 10 is -20 degrees
        }

        [Fact]
        public void TheMenuShowsWhatTheTablesAllow()
        {
            using var app = new AppDriver();
            Connect(app);
            // The default setup shows these menu states before any change.
            Assert.Equal("File: icon_done.png", app.Find<Image>("waterSensorMenuItemIcon").Source.ToString());
            Assert.True(app.Find<StackLayout>("waterTempGraphMenuItem").IsVisible);
            Assert.True(app.Find<StackLayout>("chargeVoltageGraphMenuItem").IsVisible);
            Assert.False(app.Find<StackLayout>("trailingDegreesGraphMenuItem").IsVisible);
            Assert.False(app.Find<StackLayout>("camControlFeatureTreeViewItem").IsVisible);
            Assert.False(app.Find<Expander>("matrixExpander").IsVisible);
            Assert.False(app.Find<StackLayout>("tpsGraphMenuItem").IsVisible);

            app.Open<TPSSensorPage>("tpsSensorMenuItem");
            // Turning on the TPS graph checkbox must show its menu item. Opening the graph writes
            // 2 to setup byte 5.
            app.Do("toggle activeSensorsTPSShowGraphCheckbox", "back");
            Assert.True(app.Find<StackLayout>("tpsGraphMenuItem").IsVisible);
            app.Open<Views.Graphs.TPSGraphPage>("tpsGraphMenuItem");
            app.WaitForEcu(5, 2);

            app.Do("back");
            app.Open<WaterSensorPage>("waterSensorMenuItem");
            // Turning off the water sensor must change its menu icon and hide the water
            // temperature graph item.
            app.Do("toggle activeSensorsWaterTempCheckBox", "back");
            Assert.Equal("File: icon_close.png", app.Find<Image>("waterSensorMenuItemIcon").Source.ToString());
            Assert.False(app.Find<StackLayout>("waterTempGraphMenuItem").IsVisible);

            app.Open<RetardPage>("retardMenuItem");
            app.Do("back");
            app.Open<SettingsPage>("settingsImage");
            app.Do("back");
            app.Open<DeviceInformationPage>("deviceInformationImage");
        }

        [Fact]
        public void RestartAndReloadCodesReadTheTablesAgain()
        {
            using var app = new AppDriver();
            var vm = Connect(app);
            // The MainPage is kept so that its menu icon can be read through Named while
            // WaterSensorPage is on top.
            var page = app.Page<MainPage>();
            app.Open<WaterSensorPage>("waterSensorMenuItem");
            Assert.True(app.Find<CheckBox>("activeSensorsWaterTempCheckBox").IsChecked);

            // The mode byte is changed behind the app. Code 15 must then rebuild both the open
            // page and the menu from the device's tables.
            app.EcuRequest(0xE6, WaterSensorMode, 0);
            app.Ecu.ReportError(15);
            app.WaitFor(() => vm.RealtimeErrorList[0].Code == 15, "code 15 in the list");
            Assert.Equal("Selection refreshed. Confirm driver placement", vm.RealtimeErrorList[0].Description);
            app.WaitFor(() => !app.Find<CheckBox>("activeSensorsWaterTempCheckBox").IsChecked, "the page rebuilt after code 15");
            app.WaitFor(() => Named<Image>(page, "waterSensorMenuItemIcon").Source.ToString() == "File: icon_close.png", "the menu rebuilt");

            // Code 27 must reload the tables again, which checks the box once more.
            app.EcuRequest(0xE6, WaterSensorMode, 1);
            app.Ecu.ReportError(27);
            app.WaitFor(() => vm.RealtimeErrorList[0].Code == 27, "code 27 in the list");
            Assert.Equal("Map Reloaded", vm.RealtimeErrorList[0].Description);
            app.WaitFor(() => app.Find<CheckBox>("activeSensorsWaterTempCheckBox").IsChecked, "the page rebuilt after code 27");

            // A start report with no change waiting must add to the list without any dialog.
            app.Ecu.ReportError(250);
            app.WaitFor(() => vm.RealtimeErrorList[0].Code == 250, "the restart in the list");
            Assert.Null(app.Host.PendingDialog);
            app.Do("back");
            app.WaitFor(() => app.Find<Image>("waterSensorMenuItemIcon").Source.ToString() == "File: icon_done.png", "the menu rebuilt again");
        }

        [Fact]
        public void PortalAndCompatibilityChecksOnReconnectEndInTheirRefusals()
        {
            using var app = new AppDriver();
            // With one credit, the connection goes ahead past the portal; the firmware text
            // written at product offset 29 is then refused as not compatible.
            app.Ecu.Credits = 1;
            var otherFirmware = app.WriteMapFile("other.ezecu", product: product => Encoding.ASCII.GetBytes("ECU V2.0").CopyTo(product, 29));
            app.Do("tap fileButton");
            app.Answer(otherFirmware);
            app.Page<MainPage>();
            app.Do("tap deviceConnectionImage");
            app.Reply("What action do you want to perform?", "Cancel");
            app.Reply("The connected device is not compatible with this LorvaBexConnect application", "Disconnect");
            app.Page<ConnectPage>();

            // With no credits, the portal must refuse. Both refusals may be shown, and the one on
            // top is closed first.
            app.Ecu.Credits = 0;
            app.Do("tap fileButton");
            app.Answer(app.WriteMapFile("map.ezecu"));
            app.Page<MainPage>();
            app.Do("tap deviceConnectionImage");
            app.Reply("Portal Confirmation", "Confirm");
            const string refused = "The device(000 012 034 056) is not enabled for mobile use. Please contact your service provider.";
            app.WaitFor(() => app.Shown(refused) && app.Shown("Connection could not be made to a device"), "the portal's refusal");
            if (app.Host.PendingDialog.Contains(refused))
                app.Do("answer Close");
            app.Reply("Connection could not be made to a device", "Offline Mode");
            app.WaitFor(() => App.SharedConnectedDevice.wifiSocket == null, "offline mode");
            // The uninitialised hardware message must also have been shown.
            Assert.True(app.Shown("The device hardware class is not initialised. Please contact your service provider."));
        }

        [Fact]
        public void AWriteTheDeviceNeverAnswersEndsTheConnectionAfterTenTries()
        {
            using var app = new AppDriver();
            Connect(app);
            // 0xF5 is no request the device knows: it never echoes the write.
            app.Host.Invoke(() => App.SharedConnectedDevice.threePartWriteDeviceCallback(0xF5, 1, 2));
            // The device never answers the write, so after 10 tries the app drops back to
            // ConnectPage.
            app.Reply("The write operation to the device was not successful after 10 tries", "OK");
            app.Page<ConnectPage>();
        }

        [Fact]
        public void CancelOnTheActionSheetsLeavesTheDeviceUnplugged()
        {
            using var app = new AppDriver();
            var vm = Connect(app);
            app.Do("tap openFileImage");
            // Cylinder byte 6 here sets the file apart from the device's 4, which the last assert
            // expects to be untouched.
            app.Answer(app.WriteMapFile("map.ezecu", setup => setup[Cylinders] = 6));
            app.WaitFor(() => vm.OfflineMap, "the offline map");
            app.Do("tap deviceConnectionImage");
            app.Reply("What action do you want to perform?", "Clone Device");
            app.Reply("WARNING: Device Clone", "Cancel");
            // Cancelling both the clone warning and the sheet must close the connection, keep the
            // offline map and write nothing.
            app.Reply("What action do you want to perform?", "Cancel");
            app.WaitFor(() => App.SharedConnectedDevice.wifiSocket == null, "the closed connection");
            Assert.True(app.Find<Image>("deviceConnectionImage").IsVisible);
            app.WaitFor(() => !vm.ShowLoadingIndicator, "the overlay gone");
            Assert.True(vm.OfflineMap);
            Assert.Equal(4, app.Ecu.SetupRam[Cylinders]);
        }

        [Fact]
        public void ReconnectRefusesALockedForeignOrUninitialisedDevice()
        {
            using var app = new AppDriver();
            app.Ecu.Credits = 1;
            app.Do("tap fileButton");
            app.Answer(app.WriteMapFile("map.ezecu"));
            app.Page<MainPage>();

            // Byte 236 set to 9 must get the device refused as locked.
            app.EcuRequest(0xE6, 236, 9);
            app.Do("tap deviceConnectionImage");
            app.Reply("Locked Device - The device is locked.", "Close");

            app.EcuRequest(0xE6, 236, 0);
            // Request 0xF9 rewrites the device's details, so the brand check refuses. The second
            // form below gets the device refused as not initialised.
            app.EcuRequest(0xF9, 1, 1, 0, 0, 0, 2, 1, 0, 0, 12, 34, 56);
            app.Do("tap deviceConnectionImage");
            app.Reply("The device brand is not compatible with AltaRen Android software", "Ok");

            app.EcuRequest(0xF9, 0, 1, 0, 0, 0, 1, 1, 0, 0, 12, 34, 56);
            app.Do("tap deviceConnectionImage");
            app.Reply("The device is not initialised. Please visit a dealer to get the device initialised!", "Ok");
            // After each refusal the device icon stays visible, so a reconnect can be tried again.
            Assert.True(app.Find<Image>("deviceConnectionImage").IsVisible);
        }

        // Connects over Wi-Fi and waits for the first real-time table, which reports that the device has started.
        static BaseViewModel Connect(AppDriver app)
        {
            // ConnectWifi returns the MainPage, and its binding context is read on the UI thread.
            var page = app.ConnectWifi();
            return app.Host.Invoke(() => (BaseViewModel)page.BindingContext);
        }

        // A named element of a page that need not be on top.
        static T Named<T>(Page page, string name) => (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

        static void RestartEcu(AppDriver app) => app.Ecu.Start(int.Parse(Environment.GetEnvironmentVariable("ECU_WIFI_PORT")));
    }
}
