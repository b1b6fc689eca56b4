/*
 * Checks each sensor page against app.Ecu. A control is changed through AppDriver, WaitForEcu
 * waits for a value at an index of app.Ecu.SetupRam, and going back shows that sensor's MainPage
 * icon and graph entries. The helpers share one order: Open connects, optionally edits the limit
 * table, then opens the page; BackToMenuIcon goes back and reads the icon file; the rest read
 * labels, visibility and the view model through Host.Invoke. Later tests check that cancelled
 * WARNING dialogs leave app.Ecu and the setup table as they were, that limits hide, disable and
 * clamp controls, and that live labels track the view model.
 */
using System;
using System.Globalization;
using System.Linq;
using MyApp.ViewModels;
using MyApp.Views;
using MyApp.Views.Sensors;
using Xamarin.Forms;
using Xunit;

namespace MyApp.Tests
{
    // The sensor pages' jobs: each page opened from MainPage's sensor menu, its main change sent by the poll loop to the
    // ECU and MainPage's menu rebuilt; then the rules these pages share (WARNING confirmations, the limit table, live values).
    // The ECU stand-in starts with every sensor on (graphs for lambda, battery and fuel pressure), calibrations at 100.
    public class SensorPageTests
    {
        // Connects, waits for the first real-time table (its "device started" is then behind us), sets the limits the
        // device would report, and opens the sensor page from MainPage's menu.
        static T Open<T>(AppDriver app, string menuItem, Action<Models.LimitTable> limits = null) where T : Page
        {
            app.ConnectWifi();
            // Limits are applied after ConnectWifi and before the page opens, so the page is built
            // against the edited values.
            if (limits != null)
                app.Host.Invoke(() => limits(App.SharedConnectedDevice.LimitTableData));
            return app.Open<T>(menuItem);
        }

        // Back on MainPage: the menu icon of a sensor ("icon_done.png" on, "icon_close.png" off).
        static string BackToMenuIcon(AppDriver app, string menuItem)
        {
            app.Do("back");
            app.Page<MainPage>();
            // Source is cast to FileImageSource, so the icon must have been set from a file name;
            // its File string is what the tests compare.
            return app.Host.Invoke(() => ((FileImageSource)app.Find<Image>(menuItem + "Icon").Source).File);
        }

        /// <summary>
        /// The model is fetched once and keeps being filled afterwards, so tests read its
        /// properties while waiting.
        /// </summary>
        static BaseViewModel ViewModel(AppDriver app, Page page) => app.Host.Invoke(() => (BaseViewModel)page.BindingContext);

        static bool MenuItemShown(AppDriver app, string menuItem) => app.Host.Invoke(() => app.Find<View>(menuItem).IsVisible);

        static string Text(AppDriver app, string label) => app.Host.Invoke(() => app.Find<Label>(label).Text);

        static bool Visible(AppDriver app, string name) => app.Host.Invoke(() => app.Find<VisualElement>(name).IsVisible);

        [Fact]
        public void Cam1TurnsItsInputToRisingThenOff()
        {
            using var app = new AppDriver();
            Open<Cam1SensorPage>(app, "cam1SensorMenuItem");
            // The orientation tap raises a WARNING that must be answered Ok. Index 115 then goes
            // from 1 to 2, and the label switches from Falling, as the cancel test shows, to
            // Rising.
            app.Do("tap activeSensorsCam1Button");
            app.Answer("Ok");
            app.WaitForEcu(115, 2);
            Assert.Equal("Orientation - [Rising]", Text(app, "activeSensorsCam1Label"));

            // Unchecking also needs confirmation, writes 0 to index 115, and turns the menu icon
            // to icon_close.png.
            app.Do("toggle activeSensorsCam1CheckBox");
            app.Answer("Ok");
            app.WaitForEcu(115, 0);
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "cam1SensorMenuItem"));
        }

        [Fact]
        public void Cam2TurnsItsInputOff()
        {
            using var app = new AppDriver();
            Open<Cam2SensorPage>(app, "cam2SensorMenuItem");
            app.Do("toggle activeSensorsCam2CheckBox");
            app.Answer("Ok");
            app.WaitForEcu(116, 0);
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "cam2SensorMenuItem"));
        }

        [Fact]
        public void CamHomeSetsItsSyncToothAndEdgeThenOff()
        {
            using var app = new AppDriver();
            Open<CamHomeSensorPage>(app, "camHomeSensorMenuItem");
            // Both steps go in one Do call: the tooth count of 7 goes to index 160 and the edge to
            // index 21.
            app.Do("set homeTeethNumericUpDown 7", "tap activeSensorsHomeButtonImage");
            app.WaitForEcu(160, 7);
            app.WaitForEcu(21, 2);

            app.Do("toggle activeSensorsHomeCheckBox");
            app.WaitForEcu(21, 0);
            // With the sensor off, the tooth stepper is hidden.
            Assert.False(Visible(app, "homeTeethNumericUpDown"));
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "camHomeSensorMenuItem"));
        }

        [Fact]
        public void CrankTdcSetsTestModeAndEdgeThenOffClearsTestMode()
        {
            using var app = new AppDriver();
            Open<CrankTDCSensorPage>(app, "crankTDCSensorMenuItem");
            // Test mode is ticked before the edge is tapped. Turning the sensor off must also
            // reset test mode at index 74, which is checked after the edge at index 20 reads 0.
            app.Do("toggle activeSensorsTriggerTestCheckBox", "tap activeSensorsTriggerButton");
            app.WaitForEcu(74, 1);
            app.WaitForEcu(20, 2);

            app.Do("toggle activeSensorsTriggerCheckBox");
            app.WaitForEcu(20, 0);
            app.WaitForEcu(74, 0);
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "crankTDCSensorMenuItem"));
        }

        [Fact]
        public void FuelPressureCalibrationClampWritesTheFuelCalibrationNotTheAirCalibration()
        {
            using var app = new AppDriver();
            // The limit caps fuel calibration at 80, so the tap writes 80 to index 90 instead of
            // the starting 100. Index 50, which AirCalibratesThenTurnsOff shows to be the air
            // calibration, must stay at 100.
            Open<FuelPressureSensorPage>(app, "fuelpressureSensorMenuItem", limits => limits.FuelSensorCalibrateMax = 80);
            app.Do("tap activeSensorsFuelPressureButton");
            app.WaitForEcu(90, 80);
            Assert.Equal(100, app.Ecu.SetupRam[50]);

            // 70 is under the cap, so it is written unchanged. Ticking the graph box writes 1 at
            // index 88 and removes the fuel pressure graph from the menu while the sensor stays
            // on.
            app.Do("set fuelCalibrationValveNumericUpDown 70", "tap activeSensorsFuelPressureShowGraphCheckBox");
            app.WaitForEcu(90, 70);
            app.WaitForEcu(88, 1);
            Assert.Equal(100, app.Ecu.SetupRam[50]);
            Assert.Equal("icon_done.png", BackToMenuIcon(app, "fuelpressureSensorMenuItem"));
            Assert.False(MenuItemShown(app, "fuelPressureGraphMenuItem"));
        }

        [Fact]
        public void PotSelectsTimingAndItsValueThenOff()
        {
            using var app = new AppDriver();
            Open<POTSensorPage>(app, "potSensorMenuItem");
            // Index 1 is Timing. Once the WARNING is accepted, index 14 holds 2, where Injector,
            // index 0, leaves it at 1 in the cancel test.
            app.Do("pick tuningPOTTypeComboBox 1");
            app.Answer("Ok");
            app.WaitForEcu(14, 2);
            app.Do("set potRegisterNumericUpDown 100");
            app.WaitForEcu(98, 100);

            app.Do("toggle activeSensorsTuningPotCheckBox");
            app.WaitForEcu(14, 0);
            app.Do("toggle activeSensorsTuningPotCheckBox");   // on again: the type the page shows, with no warning
            app.WaitForEcu(14, 2);
            Assert.Equal(1, app.Find<Picker>("tuningPOTTypeComboBox").SelectedIndex);
            // Only the type change asked for confirmation; switching the sensor off and on raised
            // no further WARNING.
            Assert.Equal(1, app.Host.Dialogs.Count(d => d.Contains("WARNING")));
            app.Do("toggle activeSensorsTuningPotCheckBox");
            app.WaitForEcu(14, 0);
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "potSensorMenuItem"));
        }

        [Fact]
        public void LambdaSetsWideBandAndHidesItsGraphs()
        {
            using var app = new AppDriver();
            Open<LambdaSensorPage>(app, "lambdaSensorMenuItem");
            // Picking index 1 writes 1 at index 117. Unticking the graph box writes 1 at index 8
            // and removes both lambda target graphs from the menu.
            app.Do("pick lambdaSensorInputTypeComboBox 1");
            app.WaitForEcu(117, 1);

            app.Do("toggle activeSensorsLambdaShowGraphCheckBox");
            app.WaitForEcu(8, 1);
            Assert.Equal("icon_done.png", BackToMenuIcon(app, "lambdaSensorMenuItem"));
            Assert.False(MenuItemShown(app, "lambdaTargetVoltsManGraphMenuItem"));
            Assert.False(MenuItemShown(app, "lambdaTargetVoltsRPMGraphMenuItem"));
        }

        [Fact]
        public void BatteryHidesItsGraphThenTurnsOff()
        {
            using var app = new AppDriver();
            Open<BatterySensorPage>(app, "batterySensorMenuItem");
            app.Do("toggle activeSensorsBatteryShowGraphCheckBox");
            // The graph choice and the on/off state both land at index 22, first as 1 and then as
            // 0, and the charge voltage graph stays out of the menu.
            app.WaitForEcu(22, 1);
            app.Do("toggle activeSensorsBatteryCheckBox");
            app.WaitForEcu(22, 0);
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "batterySensorMenuItem"));
            Assert.False(MenuItemShown(app, "chargeVoltageGraphMenuItem"));
        }

        [Fact]
        public void AirCalibratesThenTurnsOff()
        {
            using var app = new AppDriver();
            Open<AirSensorPage>(app, "airSensorMenuItem");
            // The button is tapped before the stepper is set. 61 reaches index 50, and turning the
            // sensor off writes 0 at index 7.
            app.Do("tap activeSensorsAirTempButton", "set airCalibrationValveNumericUpDown 61");
            app.WaitForEcu(50, 61);
            app.Do("toggle activeSensorsAirTempCheckBox");
            app.WaitForEcu(7, 0);
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "airSensorMenuItem"));
            Assert.False(MenuItemShown(app, "airGraphMenuItem"));
        }

        [Fact]
        public void WaterCalibratesThenTurnsOff()
        {
            using var app = new AppDriver();
            Open<WaterSensorPage>(app, "waterSensorMenuItem");
            app.Do("tap activeSensorsWaterTempButton", "set waterCalibrationValveNumericUpDown 62");
            app.WaitForEcu(44, 62);
            app.Do("toggle activeSensorsWaterTempCheckBox");
            app.WaitForEcu(6, 0);
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "waterSensorMenuItem"));
            Assert.False(MenuItemShown(app, "waterTempGraphMenuItem"));
        }

        [Fact]
        public void AltitudeTurnedOnShowsItsTimingAdjustmentAndWritesItsSettings()
        {
            using var app = new AppDriver();
            app.EcuRequest(0xE6, 101, 0);   // altitude sensor off, 5 degrees timing adjustment per 1000 m
            app.EcuRequest(0xE6, 94, 5);
            Open<AltitudeSensorPage>(app, "altitudeSensorMenuItem");
            app.Do("toggle activeSensorsAltitudeCheckBox");
            app.WaitForEcu(101, 1);
            // Turning the sensor on writes 1 at index 101, and the adjustment stepper shows the 5
            // preset at index 94.
            Assert.Equal(5, app.Host.Invoke(() => app.Find<Stepper>("ignitionTimingAdjustmentNumericUpDown").Value));

            // Ticking compensation moves index 101 from 1 to 2, while the adjustment of 4 and the
            // calibration of 120 go to indexes 94 and 108.
            app.Do("set ignitionTimingAdjustmentNumericUpDown 4", "toggle activeSensorsAltitudeCompensateCheckbox");
            app.Do("tap activeSensorsAltitudeButton", "set altitudeCalibrationValveNumericUpDown 120");
            app.WaitForEcu(94, 4);
            app.WaitForEcu(101, 2);
            app.WaitForEcu(108, 120);
            Assert.Equal("icon_done.png", BackToMenuIcon(app, "altitudeSensorMenuItem"));
        }

        [Fact]
        public void TpsCalibrationFollowsTheLiveValuesAndSaves()
        {
            using var app = new AppDriver();
            var vm = ViewModel(app, Open<TPSSensorPage>(app, "tpsSensorMenuItem"));
            // The polarity tap writes 1 at index 75, and the label shows Falling.
            app.Do("tap activeSensorsTPSButton", "tap tpsPolarityImageButton");
            app.WaitForEcu(75, 1);
            Assert.Equal("[Falling]", Text(app, "tpsPolarityLabel"));

            // The first tap starts calibration, with index 112 at 1, and renames the button Save.
            // The second tap saves, with 112 at 3, and closes the dialog.
            app.Do("tap tpsCalibrateButton");
            app.WaitForEcu(112, 1);
            Assert.Equal("Save", app.Host.Invoke(() => app.Find<Button>("tpsCalibrateButton").Text));

            // Strips the % sign and parses in the current culture.
            double Percent(string label) => double.Parse(Text(app, label).TrimEnd('%'), CultureInfo.CurrentCulture);
            app.WaitFor(() => app.Find<Label>("minLabel").IsVisible && app.Find<Label>("maxLabel").IsVisible, "the live minimum and maximum");
            // The live TPS must lie between the recorded minimum and maximum, and the two must
            // differ. The ranges then require both to stay between 2 and 6 percent.
            app.WaitFor(() => Percent("minLabel") <= vm.TPS && vm.TPS <= Percent("maxLabel") && Percent("minLabel") < Percent("maxLabel"),
                "a minimum below the maximum, around the live TPS");
            Assert.InRange(Percent("minLabel"), 2, 6);
            Assert.InRange(Percent("maxLabel"), 2, 6);

            app.Do("tap tpsCalibrateButton");
            app.WaitForEcu(112, 3);
            Assert.False(Visible(app, "tpsCalibrationDialog"));
            // After saving, the TPS button reopens the calibration dialog, and tpsDoneImageButton
            // closes it again.
            app.Do("tap activeSensorsTPSButton");
            Assert.True(Visible(app, "tpsCalibrationDialog"));
            app.Do("tap tpsDoneImageButton");
            Assert.False(Visible(app, "tpsCalibrationDialog"));

            // The TPS graph box writes 2 at index 5, and the TPS graph entry must stay in the
            // menu.
            app.Do("toggle activeSensorsTPSShowGraphCheckbox");
            app.WaitForEcu(5, 2);
            Assert.Equal("icon_done.png", BackToMenuIcon(app, "tpsSensorMenuItem"));
            Assert.True(MenuItemShown(app, "tpsGraphMenuItem"));
        }

        [Fact]
        public void MapSelectsAThreeBarSensorFilteredThenOff()
        {
            using var app = new AppDriver();
            Open<MapSensorPage>(app, "mapSensorMenuItem");
            // Index 2 selects the three-bar sensor, which writes 30 at both index 61 and index 83.
            app.Do("pick engineConfigurationMapSensorTypeComboBox 2");
            app.WaitForEcu(61, 30);
            app.WaitForEcu(83, 30);
            // Four teeth go to index 100 and the filtered box sets index 9 to 2; turning the
            // sensor off then writes 0 there.
            app.Do("set engineConfigurationMapTeethNumericUpDown 4", "toggle activeSensorsMapFilteredCheckbox");
            app.WaitForEcu(100, 4);
            app.WaitForEcu(9, 2);

            app.Do("toggle activeSensorsMapCheckBox");
            app.WaitForEcu(9, 0);
            Assert.Equal("icon_close.png", BackToMenuIcon(app, "mapSensorMenuItem"));
        }

        [Fact]
        public void WarningCancelledWritesNothingAndPutsTheControlBack()
        {
            using var app = new AppDriver();
            Open<Cam1SensorPage>(app, "cam1SensorMenuItem");
            // Every cancelled WARNING must leave the page as it was: the check box is re-ticked,
            // two cancelled taps leave the label at Falling, and the icon stays icon_done.png.
            app.Do("toggle activeSensorsCam1CheckBox");
            app.Answer("Cancel");
            app.WaitFor(() => app.Find<CheckBox>("activeSensorsCam1CheckBox").IsChecked, "the check box put back");
            app.Do("tap activeSensorsCam1Button");
            app.Answer("Cancel");
            app.Do("tap activeSensorsCam1Button");
            app.Answer("Cancel");
            Assert.Equal("Orientation - [Falling]", Text(app, "activeSensorsCam1Label"));
            Assert.Equal("icon_done.png", BackToMenuIcon(app, "cam1SensorMenuItem"));

            // BackToMenuIcon has already returned to MainPage, so the POT page opens straight from
            // its menu.
            app.Open<POTSensorPage>("potSensorMenuItem");
            app.Do("pick tuningPOTTypeComboBox 2");
            app.Answer("Cancel");
            app.WaitFor(() => app.Find<Picker>("tuningPOTTypeComboBox").SelectedIndex == 0, "Injector put back");

            // The stepper needs no warning, so it gives a write to wait for. Once index 98 holds
            // 100, indexes 115 and 14 and the setup table still hold their starting 1, so no
            // cancelled change was sent.
            app.Do("set potRegisterNumericUpDown 100");
            app.WaitForEcu(98, 100);
            Assert.Equal(1, app.Ecu.SetupRam[115]);
            Assert.Equal(1, app.Ecu.SetupRam[14]);
            Assert.Equal(1, App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode);
            Assert.Equal(1, App.SharedConnectedDevice.SetupTableData.POTSelectionType);
            // The four WARNINGs are the check box, the two taps and the picker.
            Assert.Equal(4, app.Host.Dialogs.Count(d => d.Contains("WARNING")));
        }

        [Fact]
        public void LimitTableHidesDisablesAndBoundsTheControls()
        {
            using var app = new AppDriver();
            Open<LambdaSensorPage>(app, "lambdaSensorMenuItem", limits =>
            {
                limits.LambdaSensorBandTypeMin = limits.LambdaSensorBandTypeMax = 255;   // not on this device
                limits.SynchronizingToothMin = 1;
                limits.SynchronizingToothMax = 36;
                limits.POTSelectionTypeMin = 1;
                limits.POTSelectionTypeMax = 2;
                limits.POTValueMin = limits.POTValueMax = 128;                          // fixed
                limits.WaterTemperatureSensorCalibratePercentageMin = 60;
                limits.WaterTemperatureSensorCalibratePercentageMax = 90;
            });
            // Band type limits of 255 on both bounds leave the input type picker off the screen
            // entirely.
            Assert.DoesNotContain("lambdaSensorInputTypeComboBox", app.Host.Screen);

            app.Do("back");
            app.Open<CamHomeSensorPage>("camHomeSensorMenuItem");
            // The tooth limits set the stepper's range, and 50, above the maximum, is written as
            // 36.
            Assert.Contains("homeTeethNumericUpDown: Stepper 1 [1..36 step 1]", app.Host.Screen);
            app.Do("set homeTeethNumericUpDown 50");
            app.WaitForEcu(160, 36);

            app.Do("back");
            app.Open<POTSensorPage>("potSensorMenuItem");
            var screen = app.Host.Screen;
            // POT type limits of 1 to 2 leave two entries. Equal value limits of 128 fix the
            // stepper at 128 and disable it, while its range stays 0 to 255.
            Assert.Contains("[0 of 2: Injector (1 Cr) | Timing (1 Cr)]", screen);
            Assert.Contains("potRegisterNumericUpDown: Stepper 128 [0..255 step 1] (disabled)", screen);

            app.Do("back");
            app.Open<WaterSensorPage>("waterSensorMenuItem");
            app.Do("tap activeSensorsWaterTempButton");
            // The tap writes the starting 100 clamped to 90, and 20, below the minimum, is written
            // as 60.
            app.WaitForEcu(44, 90);
            Assert.Contains("waterCalibrationValveNumericUpDown: Stepper 90 [60..90 step 1]", app.Host.Screen);
            app.Do("set waterCalibrationValveNumericUpDown 20");
            app.WaitForEcu(44, 60);
        }

        [Fact]
        public void LiveValueLabelsFollowTheViewModelThePollLoopFills()
        {
            using var app = new AppDriver();
            var vm = ViewModel(app, Open<WaterSensorPage>(app, "waterSensorMenuItem"));
            app.Do("tap activeSensorsWaterTempButton");
            // The expected text is rebuilt from the model on each check, with F0 rounding to whole
            // degrees; for example, 85.6 gives "86".
            string Water() => string.Format("Water Temperature: {0:F0} °C", vm.WaterTemperature);
            app.WaitFor(() => vm.WaterTemperature > 0 && app.Find<Label>("waterTemperatureValueLabel").Text == Water(), "the water temperature");
            string first = Text(app, "waterTemperatureValueLabel");
            // A second wait for a different text that still matches the model shows the label
            // keeps following the poll loop instead of keeping one reading.
            app.WaitFor(() => app.Find<Label>("waterTemperatureValueLabel").Text != first && app.Find<Label>("waterTemperatureValueLabel").Text == Water(),
                "the engine warming up");

            app.Do("back");
            app.Open<FuelPressureSensorPage>("fuelpressureSensorMenuItem");
            app.Do("tap activeSensorsFuelPressureButton");
            // The label shows the same 3.0 Bar that the dashboard test waits for on its fuel
            // panel.
            Assert.Equal("Fuel Pressure: 3.0 Bar", Text(app, "fuelPressureValueLabel"));
        }
    }
}
