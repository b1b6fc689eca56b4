using System;
using System.Linq;
using System.Text;
using MyApp.Views;
using MyApp.Views.Features;
using Xamarin.Forms;
using Xunit;

namespace MyApp.Tests
{
    // The feature pages' jobs: each page opened from MainPage's Features menu, its main change sent by the poll loop to the
    // ECU; then the rules these pages share (WARNING confirmations, the limit table, text writes, trims, GP output scaling).
    public class FeaturePageTests
    {
        // GP output n keeps its pin, type, minimum and maximum at setup 1606 + 4(n-1) (three-part write 0xEC, 0x46 + ...).
        const int GP1 = 1606;

        // Connects over Wi-Fi, waits for the device's first status in MainPage's error list (the ECU stand-in reports
        // "Device started" once: a change made before it arrives would be taken for one lost in a restart), opens Features.
        static void Connect(AppDriver app)
        {
            app.ConnectWifi();
            app.Do("tap featuresExpander");
        }

        static T OpenFeature<T>(AppDriver app, string menuItem) where T : Page
        {
            // Connect leaves the Features menu expanded, so the page's menu item can be tapped.
            Connect(app);
            return app.Open<T>(menuItem);
        }

        /// <summary>
        /// Waits for the value the page reads from the device, so a later set is not overwritten by
        /// the page's first load.
        /// </summary>
        static void WaitForValue(AppDriver app, string stepper, double value) =>
            app.WaitFor(() => app.Find<Stepper>(stepper).Value == value, stepper + " = " + value);

        /// <summary>
        /// The status image's file name, read on the UI thread: gif_pending.gif while RAM changes
        /// wait to be committed to flash, gif_connected.gif otherwise.
        /// </summary>
        static string Icon(AppDriver app) => app.Host.Invoke(() => ((FileImageSource)app.Find<Image>("connectionStatusImage").Source).File);

        /// <summary>
        /// A 15-byte text field in setup RAM, with its zero padding trimmed.
        /// </summary>
        static string EcuText(AppDriver app, int offset) => Encoding.ASCII.GetString(app.Ecu.SetupRam, offset, 15).TrimEnd('\0');

        [Fact]
        public void CamControlWritesCam2RpmsAndTheTitleIconCommitsThemToFlash()
        {
            using var app = new AppDriver();
            app.EcuRequest(0xE6, 142, 1);   // a cam 2 output pin, set on the ECU from the bench: MainPage offers Cam Control
            OpenFeature<CamControlPage>(app, "camControlFeatureTreeViewItem");
            WaitForValue(app, "vvtiCam2RPMLowNumericUpDown", 3000);

            // Byte = rpm / 100: 3500 gives 35 at 128, and 6500 gives 65 at 127.
            app.Do("set vvtiCam2RPMLowNumericUpDown 3500", "set vvtiCam2RPMHighNumericUpDown 6500");
            app.WaitForEcu(128, 35);
            app.WaitForEcu(127, 65);
            Assert.Equal("gif_pending.gif", Icon(app));
            // Only RAM has changed; flash still holds the starting 30 until the icon is tapped.
            Assert.Equal(30, app.Ecu.SetupFlash[128]);

            app.Do("tap connectionStatusImage");
            app.WaitFor(() => app.Ecu.SetupFlash[128] == 35 && app.Ecu.SetupFlash[127] == 65, "the flash write");
            app.WaitFor(() => Icon(app) == "gif_connected.gif", "the connected icon");
        }

        [Fact]
        public void EngineLimitsWritesTheRpmLimit()
        {
            using var app = new AppDriver();
            OpenFeature<EngineLimitsPage>(app, "engineLimitsMenuItem");
            WaitForValue(app, "rpmLimitNumericUpDown", 7500);
            app.Do("set rpmLimitNumericUpDown 8000");
            // 8000 rpm / 100 = 80.
            app.WaitForEcu(84, 80);
        }

        [Fact]
        public void LambdaControlWritesTheTargetVolts()
        {
            using var app = new AppDriver();
            OpenFeature<LambdaControlPage>(app, "lambdaFeatureMenuItem");
            WaitForValue(app, "lambdaTargetVoltsNumericUpDown", 45);
            app.Do("set lambdaTargetVoltsNumericUpDown 50");
            app.WaitForEcu(10, 50);
        }

        [Fact]
        public void FuelPumpControlWritesTheFuelSensorValue()
        {
            using var app = new AppDriver();
            OpenFeature<FuelPumpControlPage>(app, "fuelPumpControlFeatureMenuItem");
            WaitForValue(app, "fuelSensorValveNumericUpDown", 5);
            app.Do("set fuelSensorValveNumericUpDown 6");
            // The value is stored times ten: 6 becomes 60.
            app.WaitForEcu(89, 60);
        }

        [Fact]
        public void FlatShiftWritesTheDelayInTwoMillisecondSteps()
        {
            using var app = new AppDriver();
            OpenFeature<FlatShiftPage>(app, "flatShiftMenuItem");
            WaitForValue(app, "flatShiftDelayNumericUpDown", 100);
            app.Do("set flatShiftDelayNumericUpDown 120");
            // 120 ms in 2 ms steps is 60.
            app.WaitForEcu(133, 60);
        }

        [Fact]
        public void RetardShowsItsHeaderAndNoSetting()
        {
            using var app = new AppDriver();
            OpenFeature<RetardPage>(app, "retardMenuItem");
            var screen = app.Host.Screen;
            Assert.Contains("title: Label Retard Settings", screen);
            Assert.DoesNotContain("Stepper", screen);
            Assert.DoesNotContain("Picker", screen);
        }

        [Fact]
        public void AntiLagEnabledAfterTheWarningShowsAndWritesItsSettings()
        {
            using var app = new AppDriver();
            OpenFeature<AntiLagPage>(app, "antiLagMenuItem");
            // While anti-lag is off, its settings are hidden, so a set before the toggle could not
            // reach them.
            app.WaitFor(() => !app.Find<Stepper>("antilagMinRPMNumericUpDown").IsVisible, "the settings hidden while anti-lag is off");

            app.Do("toggle antiLagEnabledCheckbox");
            // Enabling anti-lag raises a WARNING, and only Ok lets the write of 1 at 134 go out.
            app.Answer("Ok");
            app.WaitForEcu(134, 1);
            app.Do("set antilagMinRPMNumericUpDown 4000");
            app.WaitForEcu(135, 40);
            app.Do("set antiLagTPSCutNumericUpDown 120");   // a TPS percentage stops at 100 %, the limit 255 in %
            // 120 is held at 100 %, and 100 % is written as 255.
            app.WaitForEcu(167, 255);
            Assert.Equal(100, app.Find<Stepper>("antiLagTPSCutNumericUpDown").Value);
        }

        [Fact]
        public void LaunchControlWritesTheRpmLimiter()
        {
            using var app = new AppDriver();
            OpenFeature<LaunchControlPage>(app, "launchControlMenuItem");
            WaitForValue(app, "launchControlRPMLimiterNumericUpDown", 4000);
            app.Do("set launchControlRPMLimiterNumericUpDown 4500");
            app.WaitForEcu(46, 45);
        }

        [Fact]
        public void IdleControlWritesTheTargetRpm()
        {
            using var app = new AppDriver();
            OpenFeature<IdleControlPage>(app, "idleControlMenuItem");
            WaitForValue(app, "idleControlRPMNumericUpDown", 900);
            app.Do("set idleControlRPMNumericUpDown 1000");
            // 1000 rpm / 100 = 10.
            app.WaitForEcu(35, 10);
        }

        [Fact]
        public void DualInjectorsTypeAfterTheWarningIsWrittenAndShowsTheInjectorSettings()
        {
            using var app = new AppDriver();
            OpenFeature<DualInjectorsPage>(app, "dualInjectorsMenuItem");
            app.WaitFor(() => app.Find<Picker>("microFuelingTypeComboBox").SelectedIndex == 0, "type Off shown");
            Assert.DoesNotContain("injectorTimeLimitNumericUpDown", app.Host.Screen);

            app.Do("pick microFuelingTypeComboBox 1");
            app.Answer("Ok");
            app.WaitForEcu(102, 1);
            app.Do("set injectorTimeLimitNumericUpDown 6");
            // The time limit is stored times ten: 6 becomes 60.
            app.WaitForEcu(67, 60);
        }

        [Fact]
        public void DualInjectorsTypeLeavesHiddenTheSettingsTheDeviceLacks()
        {
            using var app = new AppDriver();
            // Limit 255/255 marks the injector time limit as absent on this device.
            app.Ecu.SetLimit(67, 255, 255);
            OpenFeature<DualInjectorsPage>(app, "dualInjectorsMenuItem");
            app.Do("pick microFuelingTypeComboBox 1");
            app.Answer("Ok");
            app.WaitForEcu(102, 1);
            app.WaitFor(() => app.Host.Screen.Contains("injectorDutyLimitNumericUpDown"), "the injector settings");
            // The other injector settings appear after the type change, but the absent one stays
            // hidden.
            Assert.DoesNotContain("injectorTimeLimitNumericUpDown", app.Host.Screen);
        }

        [Fact]
        public void FuelStartAndAccTimingPumpTypeNoneIsWrittenAndHidesTheMapAndTpsGroups()
        {
            using var app = new AppDriver();
            OpenFeature<FuelStartAndACCTimingPage>(app, "fuelStartACCTimingMenuItem");
            app.WaitFor(() => app.Find<Frame>("acceleratorPumpMAPGroupBox").IsVisible && app.Find<Frame>("acceleratorPumpTPSGroupBox").IsVisible, "MAP & TPS groups");

            app.Do("pick acceleratorPumpTypeComboBox 0");
            app.WaitForEcu(37, 0);
            // Type 0 hides both groups, so their steppers leave the screen.
            Assert.DoesNotContain("acceleratorPumpTPSEnrichmentNumericUpDown", app.Host.Screen);
            Assert.DoesNotContain("acceleratorVacuumPumpEnrichmentNumericUpDown", app.Host.Screen);
        }

        [Fact]
        public void FuelAndTimingCalculationTypeIsWrittenAndRebuildsTheMenu()
        {
            using var app = new AppDriver();
            Connect(app);
            // The fuel matrix item is hidden while the calculation type is Graph MAP (index 0).
            Assert.False(app.Host.Invoke(() => app.Find<StackLayout>("fuelMatrixMenuItem").IsVisible));
            app.Open<FuelAndTimingPage>("fuelTimingMenuItem");
            app.WaitFor(() => app.Find<Picker>("fuelCalculationTypeComboBox").SelectedIndex == 0, "Graph MAP shown");

            app.Do("pick fuelCalculationTypeComboBox 2");
            app.WaitForEcu(59, 2);
            app.Do("back");
            app.Page<MainPage>();
            // MainPage rebuilds its menu on return and shows the fuel matrix item for type 2.
            Assert.True(app.Host.Invoke(() => app.Find<StackLayout>("fuelMatrixMenuItem").IsVisible));
        }

        [Fact]
        public void SparkAndTimingCalculationTypeIsWrittenAndRebuildsTheMenu()
        {
            using var app = new AppDriver();
            Connect(app);
            Assert.False(app.Host.Invoke(() => app.Find<StackLayout>("timingMatrixMenuItem").IsVisible));
            app.Open<SparkAndTimingPage>("sparkTimingMenuItem");
            app.WaitFor(() => app.Find<Picker>("timingCalculationTypeComboBox").SelectedIndex == 0, "Graph MAP shown");

            app.Do("pick timingCalculationTypeComboBox 2");
            app.WaitForEcu(109, 2);
            app.Do("back");
            app.Page<MainPage>();
            // Same rule for timing: type 2 makes the timing matrix item visible on MainPage.
            Assert.True(app.Host.Invoke(() => app.Find<StackLayout>("timingMatrixMenuItem").IsVisible));
        }

        [Fact]
        public void GeneralPurposeOutputChosenGetsItsTypeAndMaximumWritten()
        {
            using var app = new AppDriver();
            OpenFeature<GeneralPurposeOutputsPage>(app, "generalPurposeOutputsMenuItem");
            app.WaitFor(() => app.Find<Label>("selectedOutputPinIndexLabel").Text == "GP Output 1", "output 1 shown");

            app.Do("pick outputSelectedComboBox 1");
            app.WaitFor(() => app.Find<Label>("selectedOutputPinIndexLabel").Text == "GP Output 2", "output 2 shown");
            app.Do("pick outputSelectedSettingsComboBox 1");   // RPM: byte = rpm / 100
            // Output 2 starts at GP1 + 4; its type byte follows the pin byte.
            app.WaitForEcu(GP1 + 4 + 1, 1);
            app.Do("set outputSettingsMaxNumericUpDown 6000");
            // RPM type: 6000 / 100 = 60 in the maximum byte, GP1 + 4 + 3.
            app.WaitForEcu(GP1 + 4 + 3, 60);
        }

        [Fact]
        public void EngineInformationWritesTheNameZeroPadded()
        {
            using var app = new AppDriver();
            OpenFeature<EngineInformationPage>(app, "engineInfoMenuItem");
            app.WaitFor(() => app.Find<Entry>("nameTextbox").Text == "Demo car", "the name shown");
            app.Do("set nameTextbox Race car");
            // The name is written zero-padded to 15 bytes at 170.
            app.WaitFor(() => Encoding.ASCII.GetString(app.Ecu.SetupRam, 170, 15) == "Race car\0\0\0\0\0\0\0", "the name on the ECU");
        }

        [Fact]
        public void WarningCancelWritesNothingAndPutsTheControlBackOkWrites()
        {
            using var app = new AppDriver();
            OpenFeature<AntiLagPage>(app, "antiLagMenuItem");
            app.Do("toggle antiLagEnabledCheckbox");
            // Cancel must write nothing, put the check box back, and leave the icon at connected.
            app.Answer("Cancel");
            app.WaitFor(() => !app.Find<CheckBox>("antiLagEnabledCheckbox").IsChecked, "the check box put back");
            Assert.Equal("gif_connected.gif", Icon(app));

            app.Do("back", "tap idleControlMenuItem");
            app.Page<IdleControlPage>();
            app.WaitFor(() => app.Find<Picker>("idleControlTypeComboBox").SelectedIndex == 1, "Idle Valve shown");
            app.Do("pick idleControlTypeComboBox 2");
            app.Answer("Cancel");
            app.WaitFor(() => app.Find<Picker>("idleControlTypeComboBox").SelectedIndex == 1, "the picker put back");
            Assert.Equal("gif_connected.gif", Icon(app));
            // Neither cancelled change reached the model.
            Assert.False(App.SharedConnectedDevice.SetupTableData.AntiLag);
            Assert.Equal(1, App.SharedConnectedDevice.SetupTableData.IdleControlType);

            app.Do("pick idleControlTypeComboBox 2");
            app.Answer("Ok");
            app.WaitForEcu(58, 2);
            Assert.Equal(0, app.Ecu.SetupRam[134]);
            // Three WARNING dialogs: anti-lag cancelled, then idle type cancelled, then idle type
            // accepted.
            Assert.Equal(3, app.Host.Dialogs.Count(d => d.Contains("WARNING")));
        }

        [Fact]
        public void LimitTableHidesDisablesAndBoundsTheControls()
        {
            using var app = new AppDriver();
            Connect(app);
            // The limits are changed on the UI thread before the page opens, so the page is built
            // from them.
            app.Host.Invoke(() =>
            {
                var limits = App.SharedConnectedDevice.LimitTableData;
                // A minimum and maximum of 255 mark the setting as absent, so the TPS gain stepper
                // is hidden.
                limits.TPSGainMin = limits.TPSGainMax = 255;                     // not on this device
                // Minimum equal to maximum fixes the value, so the host refuses a set on the
                // disabled stepper.
                limits.InjectionSyncToothMin = limits.InjectionSyncToothMax = 1; // fixed
                limits.FuelCutRPMMin = 5000;
                limits.FuelCutRPMMax = 7000;
                limits.InjectionTypeMin = 1;
                limits.InjectionTypeMax = 2;
            });
            app.Open<FuelAndTimingPage>("fuelTimingMenuItem");
            app.WaitFor(() => app.Find<Picker>("injectionTypeComboBox").SelectedIndex == 0, "Batch shown");

            Assert.DoesNotContain("fuelTPSGainNumericUpDown", app.Host.Screen);
            Assert.Throws<ArgumentException>(() => app.Do("set fuelInjectionSyncToothNumericUpDown 2"));
            // Injection type limits 1..2 leave only two picker items, and index 0 is Batch.
            Assert.Equal(new[] { "Batch (4 Cr)", "Split Batch (4 Cr)" }, app.Host.Invoke(() => app.Find<Picker>("injectionTypeComboBox").Items.ToArray()));

            app.Do("set fuelRPMFuelCutOffNumericUpDown 9000");
            // 9000 is held at the 7000 maximum, so 7000 / 100 = 70.
            app.WaitForEcu(15, 70);
            app.Do("set fuelRPMFuelCutOffNumericUpDown 2000");
            // 2000 is raised to the 5000 minimum, giving 50.
            app.WaitForEcu(15, 50);
        }

        [Fact]
        public void UnchangedEngineTextsWriteNothing()
        {
            using var app = new AppDriver();
            OpenFeature<EngineInformationPage>(app, "engineInfoMenuItem");
            app.WaitFor(() => app.Find<Entry>("engineTextbox").Text == "1.6 16V", "the engine text shown");
            // Bench writes change the first letters of the name (at 170) and of the engine text
            // (at 200) on the ECU only.
            app.EcuRequest(0xE6, 170, (byte)'M');   // the ECU's name and engine text changed from the bench meanwhile
            app.EcuRequest(0xE6, 200, (byte)'2');

            // The engine text is set to what the page already shows, so only the model is written.
            app.Do("set engineTextbox 1.6 16V", "set modelTextbox Sport");
            app.WaitFor(() => EcuText(app, 185) == "Sport", "the model on the ECU");
            // The bench changes survive, so neither the name nor the engine text was written
            // again.
            Assert.Equal("Memo car", EcuText(app, 170));
            Assert.Equal("2.6 16V", EcuText(app, 200));
        }

        [Fact]
        public void ResetAllTrimsPutsEachInjectorBackToOneHundredPercentWithinItsLimits()
        {
            using var app = new AppDriver();
            Connect(app);
            // Caps injector 1's trim at 98 before the page reads the limits.
            app.Host.Invoke(() => App.SharedConnectedDevice.LimitTableData.INJ1TrimValueMax = 98);
            app.Open<FuelAndTimingPage>("fuelTimingMenuItem");
            WaitForValue(app, "injectorTrimInj2CountNumericUpDown", 100);
            app.Do("set injectorTrimInj2CountNumericUpDown 95", "set injectorTrimInj4CountNumericUpDown 105");
            // Trims are stored as percent times two: 95 gives 190, and 105 gives 210.
            app.WaitForEcu(146, 190);
            app.WaitForEcu(148, 210);

            app.Do("tap resetTrimCountButton");
            // Reset sets 100 %, but injector 1 is held at its 98 maximum: 98 × 2 = 196.
            app.WaitForEcu(145, 196);
            for (int register = 146; register <= 152; register++)
                app.WaitForEcu(register, 200);
            Assert.Equal(98, app.Host.Invoke(() => app.Find<Stepper>("injectorTrimInj1CountNumericUpDown").Value));
            Assert.Equal(100, app.Host.Invoke(() => app.Find<Stepper>("injectorTrimInj4CountNumericUpDown").Value));
        }

        [Fact]
        public void GeneralPurposeOutputMinimumAndMaximumAreScaledByTheOutputType()
        {
            using var app = new AppDriver();
            OpenFeature<GeneralPurposeOutputsPage>(app, "generalPurposeOutputsMenuItem");
            app.WaitFor(() => app.Find<Label>("selectedOutputPinIndexLabel").Text == "GP Output 1", "output 1 shown");

            app.Do("pick outputSelectedSettingsComboBox 4");   // water temperature: byte = °C + 40
            // Type 4 is water temperature, stored as °C + 40.
            app.WaitForEcu(GP1 + 1, 4);
            app.Do("set outputSettingsMinNumericUpDown 80", "set outputSettingsMaxNumericUpDown 95");
            app.WaitForEcu(GP1 + 2, 120);
            // 80 °C gives 120, and 95 °C gives 135.
            app.WaitForEcu(GP1 + 3, 135);

            app.Do("pick outputSelectedSettingsComboBox 3");   // TPS: byte = % * 2.55, the bytes kept and shown in %
            app.WaitForEcu(GP1 + 1, 3);
            // The bytes stay unchanged and are shown in %: 120 / 2.55 ≈ 47 and 135 / 2.55 ≈ 53.
            app.WaitFor(() => app.Find<Label>("outputSettingsMinLabel").Text == "47%" && app.Find<Label>("outputSettingsMaxLabel").Text == "53%", "min and max in %");
            app.Do("set outputSettingsMaxNumericUpDown 60");
            // 60 % × 2.55 = 153.
            app.WaitForEcu(GP1 + 3, 153);
            // The untouched minimum byte keeps its 120.
            Assert.Equal(120, app.Ecu.SetupRam[GP1 + 2]);
        }
    }
}
