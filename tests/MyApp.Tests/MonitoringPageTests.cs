/*
 * Drives the monitoring pages through AppDriver as a user would: it connects over Wi-Fi, opens
 * each page from MainPage's menu or images, and checks labels against the view model the poll loop
 * fills or against values set up in app.Ecu. Tests that change the device first, through
 * EcuRequest or limit table edits, do so around ConnectWifi and before the page opens. The
 * settings test runs two AppDriver instances over one home directory to check that a value
 * survives a restart. Two helpers read the error list from the host's screen text and retry a tap
 * until Do stops throwing ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MyApp.ViewModels;
using MyApp.Views;
using Xamarin.Forms;
using Xunit;

namespace MyApp.Tests
{
    // The monitoring pages opened from MainPage's menu: dashboard, data logger, errors, device information, settings.
    public class MonitoringPageTests
    {
        [Fact]
        public void DashboardShowsTheLiveValues()
        {
            using var app = new AppDriver();
            app.EcuRequest(0xE6, 104, 1);   // the device reports its injector time
            app.ConnectWifi();
            app.Host.Invoke(() =>
            {
                // The limits are edited inside Host.Invoke before the dashboard opens, which is
                // why the battery panel is asserted hidden below.
                var limits = App.SharedConnectedDevice.LimitTableData;
                limits.BatterySensorModeMin = limits.BatterySensorModeMax = 255;   // no battery sensor fitted
            });
            var dashboard = app.Open<DashboardPage>("dashboardMenuItem");
            var vm = (BaseViewModel)dashboard.BindingContext;

            // F formats with the invariant culture so the expected text always uses '.' as the
            // decimal point; for example, 1.5 with "F2" gives "1.50".
            string Text(string panel) => app.Find<Label>(panel + "ValueLabelHorizontal").Text;
            string F(double value, string format) => value.ToString(format, CultureInfo.InvariantCulture);
            app.WaitFor(() => Text("pot") == "50%" && Text("altitude") == "1.01 Bar" && Text("fuel") == "3.0 Bar", "the POT, altitude and fuel pressure panels");
            // Expected strings are rebuilt from the view model on every check, so the wait passes
            // only once every label shows what the model holds at that moment; for example, an
            // Injector of 2.36 must appear as "2.4 ms".
            app.WaitFor(() => vm.RPM > 0 && Text("lambda") == vm.Lambda.ToString() && Text("map") == F(vm.MapSensor, "F2") + " Bar"
                && Text("injector") == F(vm.Injector, "F1") + " ms" && Text("injectorDuty") == F(vm.InjectorDuty, "F1") + "%"
                && Text("tps") == vm.TPS + "%" && Text("timing") == vm.Timing + "°"
                && Text("waterTemperature") == vm.WaterTemperature + " °C" && Text("airTemperature") == vm.AirTemperature + " °C",
                "the panels showing the decoded values");
            var timings = new HashSet<string>();
            // HashSet.Add only runs when the label matches the model, and it returns false for a
            // text already seen. The condition therefore holds only at the moment a third distinct
            // matching timing is shown, which proves the panel keeps updating instead of freezing
            // on one reading.
            app.WaitFor(() => Text("timing") == vm.Timing + "°" && timings.Add(Text("timing")) && timings.Count == 3, "the timing panel following the engine");
            Assert.False(app.Find<Frame>("batteryDigitalPanelHorizontal").IsVisible);
            Assert.True(app.Find<Frame>("injectorDutyDigitalPanelHorizontal").IsVisible);

            // app.Ecu is stopped before tapping offlineModeButton. TapWhenShown retries the tap,
            // and afterwards the shared device must have no wifiSocket.
            app.Ecu.Stop();
            TapWhenShown(app, "offlineModeButton");
            Assert.Null(App.SharedConnectedDevice.wifiSocket);
            app.Do("back");
            // In offline mode the dashboard item keeps the app on MainPage, and a "No Device"
            // alert is expected to follow.
            app.Open<MainPage>("dashboardMenuItem");
            app.WaitFor(() => app.Shown("No Device"), "the no device alert");
        }

        [Fact]
        public void DashboardHidesTheMapPanelsWithTheMapSensorOff()
        {
            using var app = new AppDriver();
            app.ConnectWifi();
            app.Open<Views.Sensors.MapSensorPage>("mapSensorMenuItem");
            app.Do("toggle activeSensorsMapCheckBox");
            // The write of 0 at index 9 must reach app.Ecu before going back, so the dashboard
            // opened next sees the MAP sensor off in both orientations.
            app.WaitForEcu(9, 0);
            app.Do("back");
            app.Page<MainPage>();
            app.Open<DashboardPage>("dashboardMenuItem");
            Assert.False(app.Find<Frame>("mapDigitalPanelHorizontal").IsVisible);
            Assert.False(app.Find<Frame>("mapDigitalPanelVertical").IsVisible);
        }

        [Fact]
        public void DataLoggerRecordsTheFramesAndSavesThem()
        {
            using var app = new AppDriver();
            app.ConnectWifi();
            var logger = app.Open<DataLoggerPage>("dataLoggerMenuItem");
            var vm = (BaseViewModel)logger.BindingContext;
            app.Do("tap startLogButton");
            // LoggedData is fetched once and the same collection object is polled afterwards, so
            // the count only grows if the view model adds to that instance.
            var frames = app.Host.Invoke(() => vm.LoggedData);
            app.WaitFor(() => frames.Count >= 5, "five logged frames");
            app.Do("tap stopLogButton");
            app.WaitFor(() => app.Shown("Your log file was created successfully"), "the saved alert");
            var documents = Path.Combine(app.Home, "Documents");
            // Single fails if stopping saved no log or more than one. The setup file must share
            // the log's name, with only the extension changed.
            var log = Directory.GetFiles(documents, "*.ezeculog").Single();
            var map = Directory.GetFiles(documents, "*.ezecu").Single();
            // The name is the serial number shown on the device page without spaces, an
            // underscore, then ten digits.
            Assert.Matches(@"^000012034056_\d{10}\.ezeculog$", Path.GetFileName(log));
            Assert.Equal(Path.ChangeExtension(log, ".ezecu"), map);
            // Code page 1252 is a single-byte encoding, so each character between the data tags
            // encodes back to one byte of the frame. The lazy patterns with Singleline keep each
            // match inside one entry even when the data holds line breaks.
            var encoding = Encoding.GetEncoding(1252);
            var entries = Regex.Matches(File.ReadAllText(log, encoding), "<entry>.*?<data>(.*?)</data>", RegexOptions.Singleline);
            Assert.Equal(frames.Select(frame => frame.Data), entries.Select(entry => encoding.GetBytes(entry.Groups[1].Value)));
            Assert.Contains("<setup>" + encoding.GetString(app.Ecu.SetupRam) + "</setup>", File.ReadAllText(map, encoding));
            app.Do("answer OK");

            // Second round: leaving with an unsaved log asks whether to close. Answering No must
            // empty the log and stop logging, so Documents still holds only the first log.
            app.Do("tap startLogButton");
            frames = app.Host.Invoke(() => vm.LoggedData);
            app.WaitFor(() => frames.Count > 0, "a logged frame");
            app.Do("back");
            app.WaitFor(() => app.Host.PendingDialog?.StartsWith("alert: Close?") == true, "the question to save");
            app.Do("answer No");
            app.WaitFor(() => vm.LoggedData.Count == 0 && !vm.LogRealtimeData, "the log discarded");
            Assert.Single(Directory.GetFiles(documents, "*.ezeculog"));
        }

        [Fact]
        public void ErrorsListsTheReportedCodesNewestFirst()
        {
            using var app = new AppDriver();
            app.ConnectWifi();
            app.Open<ErrorsPage>("errorsMenuItem");
            // Each reported code is shown as a new line at the top of the list, so after code 7
            // the code 1 message moves to the second line.
            app.Ecu.ReportError(1);
            app.WaitFor(() => ErrorLines(app).FirstOrDefault()?.EndsWith("Missing crank pulses") == true, "the first error");
            app.Ecu.ReportError(7);
            app.WaitFor(() => ErrorLines(app).FirstOrDefault()?.EndsWith("Fuel pressure safety cut-out") == true, "the second error");
            Assert.EndsWith("Missing crank pulses", ErrorLines(app)[1]);
            app.Do("tap clearErrorsButton");
            app.WaitFor(() => ErrorLines(app).Count == 0, "an empty list");
        }

        [Fact]
        public void DeviceInformationShowsTheProductDetails()
        {
            using var app = new AppDriver();
            // The credits passed here come back on creditsLabel. The serial labels show the digits
            // in groups of three.
            app.ConnectWifi(credits: 3);
            app.Open<DeviceInformationPage>("deviceInformationImage");
            app.WaitFor(() => app.Find<Label>("serialNumberLabel").Text == "000 012 034 056", "the serial number");
            Assert.Equal("000 012 034 057", app.Find<Label>("boardSerialNumberLabel").Text);
            Assert.Equal("ECU V1.0", app.Find<Label>("firmwareNameLabel").Text);
            Assert.Equal("001.01", app.Find<Label>("softwareVersionLabel").Text);
            Assert.Equal("0", app.Find<Label>("protocolVersionLabel").Text);
            Assert.Equal("1", app.Find<Label>("hardwareReleaseLabel").Text);
            Assert.Equal("3", app.Find<Label>("creditsLabel").Text);
        }

        [Fact]
        public void SettingsKeepTheMaxPollErrorCount()
        {
            // Both drivers share this home directory, so the properties saved by the first are
            // read by the second.
            var home = Directory.CreateTempSubdirectory("myapp").FullName;
            using (var first = new AppDriver(home))
            {
                var main = first.ConnectWifi();
                first.Open<SettingsPage>("settingsImage");
                first.WaitFor(() => first.Find<Stepper>("maxPollErrorCountNumericUpDown").Value == 1, "the saved count");
                first.Do("set maxPollErrorCountNumericUpDown 5");
                // PollCounter is private, so it is read by reflection to see the poll loop take up
                // the new count without a restart.
                var pollCounter = typeof(MainPage).GetField("PollCounter", BindingFlags.Instance | BindingFlags.NonPublic);
                first.WaitFor(() => (int)pollCounter.GetValue(main) == 5, "the poll loop using the count");
                first.Ecu.Stop();
                // The tap is retried after app.Ecu stops until exitButton can be tapped, and the
                // app must then return to ConnectPage.
                TapWhenShown(first, "exitButton");
                first.Page<ConnectPage>();
            }
            // This driver never connects: settings open from settingsButton, and exitButton must
            // not be on the screen.
            using var second = new AppDriver(home);
            Assert.Equal(5, second.Host.Invoke(() => Convert.ToInt32(Application.Current.Properties["MaxPollErrorCount"])));
            second.Open<SettingsPage>("settingsButton");
            second.WaitFor(() => second.Find<Stepper>("maxPollErrorCountNumericUpDown").Value == 5, "the kept count");
            Assert.DoesNotContain("exitButton", second.Host.Screen);
            second.Do("set maxPollErrorCountNumericUpDown 7");
            // The stepper change is written to Application.Current.Properties at once, without
            // leaving the page.
            Assert.Equal(7, second.Host.Invoke(() => Convert.ToInt32(Application.Current.Properties["MaxPollErrorCount"])));
        }

        // The errors list as the screen shows it, newest first.
        static List<string> ErrorLines(AppDriver app) =>
            app.Host.Screen.Split('\n').SkipWhile(line => !line.StartsWith("list: ListView")).Skip(1).TakeWhile(line => line.StartsWith("  - ")).ToList();

        /// <summary>
        /// Treats an ArgumentException from Do as the control not being there yet and retries. The
        /// name is given to WaitFor to describe what it waited for.
        /// </summary>
        static void TapWhenShown(AppDriver app, string name) =>
            app.WaitFor(() =>
            {
                try
                {
                    app.Do("tap " + name);
                    return true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }, name);
    }
}
