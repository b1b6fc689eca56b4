using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Models;
using MyApp.ViewModels;
using MyApp.Views;
using MyApp.Views.Graphs;
using Xamarin.Forms;
using Xunit;

namespace MyApp.Tests
{
    // The graph pages: each opened from MainPage's menu, tuned on its cursor point, its curve sent by MainPage's poll loop
    // to the ECU stand-in; then the tuning rules the pages share.
    public class GraphPageTests
    {
        /// <summary>
        /// The prime pulse table holds tenths, so encode multiplies by 10: a shown 4.4 becomes byte
        /// 44, as InitialiseFlattensTheCurveToTheCursorValue also expects.
        /// </summary>
        [Fact]
        public void WaterTempGraphWritesThePrimePulseCurve() =>
            TuneUp<WaterTempGraphPage>("waterTempGraphMenuItem", "startPrimePulseSeries", s => s.WaterPrimeChartData, y => y * 10).Dispose();

        /// <summary>
        /// Here encode adds 100, so a shown 0 is byte 100 and a shown 1 is byte 101.
        /// </summary>
        [Fact]
        public void WaterTempCompGraphWritesTheFuelCurve() =>
            TuneUp<WaterTempCompGraphPage>("waterTempCompGraphMenuItem", "dataFuelSeries", s => s.WaterTemperatureFuelChartData, y => y + 100).Dispose();

        /// <summary>
        /// Before connecting, setup byte 51 is written as 1, the same setting
        /// TuningModesMoveTheRightPoints uses on this page.
        /// </summary>
        [Fact]
        public void TrailingDegreeGraphWritesItsCurve() =>
            TuneUp<TrailingDegreeGraphPage>("trailingDegreesGraphMenuItem", "dataSeries", s => s.TrailingDegreesChartData, y => y, settings: new[] { (51, 1) }).Dispose();

        /// <summary>
        /// This page's cursor is the tpsAdjustmentOverLay series, not adjustmentOverLay, and setup
        /// byte 5 is written as 3 before connecting.
        /// </summary>
        [Fact]
        public void TPSGraphWritesItsCurve() =>
            TuneUp<TPSGraphPage>("tpsGraphMenuItem", "tpsDataSeries", s => s.TPSCompensationChartData, y => y + 100, settings: new[] { (5, 3) }, cursor: "tpsAdjustmentOverLay").Dispose();

        [Fact]
        public void LambdaTargetVoltsRPMCompGraphWritesItsCurve() =>
            TuneUp<LambdaTargetVoltsRPMCompGraphPage>("lambdaTargetVoltsRPMGraphMenuItem", "dataSeries", s => s.LambdaRPMCompensationChartData, y => y + 100).Dispose();

        [Fact]
        public void LambdaTargetVoltsManPresGraphWritesItsCurve() =>
            TuneUp<LambdaTargetVoltsManPresGraphPage>("lambdaTargetVoltsManGraphMenuItem", "dataSeries", s => s.LambdaManifoldPressureChartData, y => y + 100).Dispose();

        // Points are degrees, the table keeps tens of degrees: six taps of one degree move the byte by one.
        [Fact]
        public void InjectionDegreesGraphWritesThePrimaryCurve() =>
            TuneUp<InjectionDegreesGraphPage>("injectionDegreesGraphMenuItem", "dataPrimarySeries", s => s.InjectionDegreesPrimaryChartData, y => y / 10, settings: new[] { (71, 0) }, taps: 6).Dispose();

        /// <summary>
        /// Encode multiplies by 10, the same tenths scaling as the prime pulse curve.
        /// </summary>
        [Fact]
        public void FuelSetpointGraphWritesItsCurve() =>
            TuneUp<FuelSetpointGraphPage>("fuelSetpointGraphMenuItem", "dataSeries", s => s.FuelPressureSetPointChartData, y => y * 10).Dispose();

        [Fact]
        public void FuelPressureGraphWritesItsCurve() =>
            TuneUp<FuelPressureGraphPage>("fuelPressureGraphMenuItem", "dataSeries", s => s.FuelPressureCorrectionChartData, y => y + 100).Dispose();

        [Fact]
        public void FuelLoadGraphWritesItsCurveSplitFuelMarkersAndSettings()
        {
            // TuneUp has already tuned the fuel curve, and the same connection goes on to the
            // split fuel markers and the settings.
            using var app = TuneUp<FuelLoadGraphPage>("fuelLoadGraphMenuItem", "fuelSeries", s => s.ManifoldVSFuelPressureChartData, y => y * 10);

            // With picker entry 4 chosen, one tap right must bring setup byte 96 to 1.
            app.Do("pick splitFuelPicker 4", "tap tuneSplitFuelRightImage");
            app.WaitForEcu(96, 1);
            // After two taps right on entry 3, the fourth marker must share an X with the fifth
            // marker, and setup byte 41 must read 1.
            app.Do("pick splitFuelPicker 3", "tap tuneSplitFuelRightImage", "tap tuneSplitFuelRightImage");
            Assert.Equal(Cursor(app, "fifthSplitFuelOverLay"), Cursor(app, "fourthSplitFuelOverLay"));
            app.WaitForEcu(41, 1);
            // One tap left must bring byte 41 back to 0.
            app.Do("tap tuneSplitFuelLeftImage");
            app.WaitForEcu(41, 0);

            // The offset is written in tenths: 1.5 reaches setup byte 123 as 15.
            app.Do("tap openSettingsImage", "set fuelOffsetNumericUpDown 1.5");
            app.WaitForEcu(123, 15);
            app.Do("tap microImage");   // the cursor moves to the nearest of the micro-fuel curve's 32 points, which up tunes
            // Only the first two of the micro series' points are accepted as the cursor's position
            // after the tap.
            int index = Array.IndexOf(PointsX(app, "microSeries"), Cursor(app, "adjustmentOverLay"));
            Assert.InRange(index, 0, 1);
            byte[] micro = app.EcuSetup().MicroFuelVacuumCorrectionChartData;
            micro[index]++;
            app.Do("tap tuneUpImage");
            WaitForTable(app, s => s.MicroFuelVacuumCorrectionChartData, micro);
        }

        [Fact]
        public void FuelGraphWritesTheLowCurve() =>
            TuneUp<FuelGraphPage>("fuelGraphMenuItem", "lowSeries", s => s.LowCompensationPressureChartData, y => y + 100).Dispose();

        // The table holds 150 RPM steps; the page shows and writes those up to the RPM range, the rest as 0.
        [Fact]
        public void DynamicTimingGraphWritesItsCurve() =>
            TuneUp<DynamicTimingGraphPage>("dynamicTimingGraphMenuItem", "dataSeries", s => s.TimingChartData, y => y).Dispose();

        // An RPM range past the table's 150 steps: the points past it repeat its last value, and a tune writes the 150.
        [Fact]
        public void DynamicTimingPastTheTableRepeatsItsLastValue()
        {
            // Setup byte 81 set to 160 makes the page build 160 points, while the table keeps 150.
            using var app = Connect((81, 160));
            OpenGraph<DynamicTimingGraphPage>(app, "dynamicTimingGraphMenuItem");
            byte[] table = app.EcuSetup().TimingChartData;
            double[] ys = Ys(app, "dataSeries");
            Assert.Equal(160, ys.Length);
            // ys[150..] covers indices 150 to 159, the ten points past the table, and each must
            // equal table[149], its last byte.
            Assert.All(ys[150..], y => Assert.Equal(table[149], y));
            // Mode 0 with one tap right and one tap up changes only point 1. The encode here is
            // the identity, so table[1] goes up by one and the other 149 bytes stay as they were.
            app.Do("pick tuningModePicker 0", "tap tuneRightImage", "tap tuneUpImage");
            table[1]++;
            WaitForTable(app, s => s.TimingChartData, table);
        }

        [Fact]
        public void CruiseTimingGraphWritesTheLowPressureCurve() =>
            TuneUp<CruiseTimingGraphPage>("cruiseTimingGraphMenuItem", "lowPressureSeries", s => s.ManifoldPressureChartDataLowData, y => y + 100).Dispose();

        [Fact]
        public void ChargeVoltageGraphWritesTheFuelCurve() =>
            TuneUp<ChargeVoltageGraphPage>("chargeVoltageGraphMenuItem", "dataFuelSeries", s => s.ChargeVoltageFuelCompesationChartData, y => y + 100).Dispose();

        [Fact]
        public void AirTempGraphWritesTheFuelCurve() =>
            TuneUp<AirTempGraphPage>("airGraphMenuItem", "dataFuelSeries", s => s.AirTemperatureFuelChartData, y => y + 100).Dispose();

        [Fact]
        public void TimingMatrixWritesItsRPMResolution()
        {
            // With byte 109 set to 2, the stepper must show 500. A value of 600 is written to byte
            // 114 as 6, one byte per hundred.
            using var app = Connect((109, 2));
            app.Open<TimingMatrixPage>("timingMatrixMenuItem");
            Assert.Equal(500, app.Find<Stepper>("rpmIncrementNumericUpDown").Value);
            app.Do("set rpmIncrementNumericUpDown 600");
            app.WaitForEcu(114, 6);
        }

        [Fact]
        public void FuelMatrixWritesItsRPMResolution()
        {
            // The same as the timing matrix: 700 reaches byte 113 as 7.
            using var app = Connect((59, 4));
            app.Open<FuelMatrixPage>("fuelMatrixMenuItem");
            Assert.Equal(500, app.Find<Stepper>("rpmIncrementNumericUpDown").Value);
            app.Do("set rpmIncrementNumericUpDown 700");
            app.WaitForEcu(113, 7);
        }

        [Fact]
        public void TuningModesMoveTheRightPoints()
        {
            using var app = Connect((51, 1));
            OpenGraph<TrailingDegreeGraphPage>(app, "trailingDegreesGraphMenuItem");
            // Taken before the cursor moves; each pass of the loop below adds to it, so the modes
            // build on one another.
            double[] expected = Ys(app, "dataSeries");
            // Two taps right put the cursor on point 2.
            app.Do("tap tuneRightImage", "tap tuneRightImage");

            (int Mode, Func<int, bool> Moves)[] modes = { (0, i => i == 2), (2, i => i <= 2), (3, i => i >= 2), (1, i => true) };
            // With the cursor on point 2, mode 0 moves only point 2, mode 2 points 0 to 2, mode 3
            // point 2 onward, and mode 1 every point. For example, point 0 gains 1 in modes 2 and
            // 1, so 2 in all.
            foreach (var (mode, moves) in modes)
            {
                app.Do("pick tuningModePicker " + mode, "tap tuneUpImage");
                expected = expected.Select((y, i) => moves(i) ? y + 1 : y).ToArray();
                Assert.Equal(expected, Ys(app, "dataSeries"));
            }
            // The trailing table is 30 bytes and the identity encode keeps them equal to the shown
            // values.
            WaitForTable(app, s => s.TrailingDegreesChartData, Table(expected, y => y, 30));
        }

        [Fact]
        public void ValuesStayWithinTheAxisLimits()
        {
            using var app = Connect();
            OpenGraph<FuelSetpointGraphPage>(app, "fuelSetpointGraphMenuItem");
            // Mode 1 tunes every point. After five taps up each point must read 7, so further taps
            // stop at the axis top.
            app.Do("tap fuelPumpTargetPressureIncrementButtonImage", "pick tuningModePicker 1");
            for (int i = 0; i < 5; i++)
                app.Do("tap tuneUpImage");
            Assert.All(Ys(app, "dataSeries"), y => Assert.Equal(7, y));

            // The cursor never moved, so mode 0 works on point 0 alone. Eight taps down must stop
            // it at 0 and leave the other 11 points at 7.
            app.Do("pick tuningModePicker 0");
            for (int i = 0; i < 8; i++)
                app.Do("tap tuneDownImage");
            double[] shown = Ys(app, "dataSeries");
            Assert.Equal(new double[] { 0 }.Concat(Enumerable.Repeat(7.0, 11)), shown);
            // Twelve points at tenths become byte 0 followed by eleven bytes of 70.
            WaitForTable(app, s => s.FuelPressureSetPointChartData, Table(shown, y => y * 10, 12));
        }

        [Fact]
        public void InitialiseFlattensTheCurveToTheCursorValue()
        {
            using var app = Connect();
            OpenGraph<WaterTempGraphPage>(app, "waterTempGraphMenuItem");
            // Three taps right put the cursor on point 3, whose 4.4 then fills the whole 18-point
            // curve. The comparison allows 3 decimal places.
            app.Do("tap tuneRightImage", "tap tuneRightImage", "tap tuneRightImage", "tap initialiseGraphImage");
            Assert.All(Ys(app, "startPrimePulseSeries"), y => Assert.Equal(4.4, y, 3));
            WaitForTable(app, s => s.WaterPrimeChartData, Enumerable.Repeat((byte)44, 18).ToArray());

            // The start enrichment curve, in mode 4 with a tap down, must also end flat, at 2.7,
            // which is stored as 27 in each of its 18 bytes.
            app.Do("tap waterCompensationStartEnrichmentImage", "pick tuningModePicker 4", "tap tuneDownImage");
            Assert.All(Ys(app, "startEnrichmentSeries"), y => Assert.Equal(2.7, y, 3));
            WaitForTable(app, s => s.WaterStartEnrichmentChartData, Enumerable.Repeat((byte)27, 18).ToArray());
        }

        [Fact]
        public void TheCursorMovesAndStopsAtTheEnds()
        {
            using var app = Connect();
            // The last cursor X each page must reach: 23 * 80 / 24, about 76.667, on the lambda
            // RPM page, and 79 on the dynamic timing page.
            foreach (var (menuItem, last) in new[] { ("lambdaTargetVoltsRPMGraphMenuItem", 23 * 80 / 24.0), ("dynamicTimingGraphMenuItem", 79.0) })
            {
                app.Do("tap " + menuItem);
                // The menu tap is done by hand here, so the test first waits for MainPage to leave
                // the top and then waits for the landscape grid.
                app.WaitFor(() => !(app.Host.CurrentPage is MainPage), menuItem);
                app.WaitFor(() => app.Find<Grid>("horizontalGridView").IsVisible, "the graph");
                // Two taps right and three taps left: the third tap left must leave the cursor at
                // X 0, not beyond it.
                app.Do("tap tuneRightImage", "tap tuneRightImage", "tap tuneLeftImage", "tap tuneLeftImage", "tap tuneLeftImage");
                Assert.Equal(0, Cursor(app, "adjustmentOverLay"));
                // Ninety taps are more than either curve has points, so the cursor must stop on
                // the last point, checked to 6 decimal places.
                for (int i = 0; i < 90; i++)
                    app.Do("tap tuneRightImage");
                Assert.Equal(last, Cursor(app, "adjustmentOverLay"), 6);
                // The test returns to MainPage before the next menu item is tapped.
                app.Do("back");
                app.Page<MainPage>();
            }
        }

        [Fact]
        public void TheRealTimeOverlayFollowsThePollLoop()
        {
            using var app = Connect();
            OpenGraph<DynamicTimingGraphPage>(app, "dynamicTimingGraphMenuItem");
            var vm = (BaseViewModel)app.Host.CurrentPage.BindingContext;
            // The second wait needs a new X that still equals vm.RPM, so the overlay must follow a
            // later poll, not only the first.
            app.WaitFor(() => Cursor(app, "realTimeOverLay") == vm.RPM, "the overlay at the engine speed");
            double first = Cursor(app, "realTimeOverLay");
            app.WaitFor(() => Cursor(app, "realTimeOverLay") != first && Cursor(app, "realTimeOverLay") == vm.RPM, "the overlay at the next engine speed");

            app.Do("back");
            OpenGraph<WaterTempGraphPage>(app, "waterTempGraphMenuItem");
            // Only a reading of 20 or more is accepted.
            app.WaitFor(() => Cursor(app, "realTimeOverLay") == vm.WaterTemperature && vm.WaterTemperature >= 20, "the overlay at the water temperature");
        }

        [Fact]
        public void TheNamedSlipsStayMended()
        {
            using var app = Connect();
            OpenGraph<FuelPressureGraphPage>(app, "fuelPressureGraphMenuItem");
            byte[] tps = app.EcuSetup().TPSCompensationChartData;
            // Mode 1 and one tap up raise all 30 bytes of the correction table to 101.
            app.Do("pick tuningModePicker 1", "tap tuneUpImage");
            WaitForTable(app, s => s.FuelPressureCorrectionChartData, Enumerable.Repeat((byte)101, 30).ToArray());
            Assert.Equal(tps, App.SharedConnectedDevice.SetupTableData.TPSCompensationChartData);
            Assert.Equal(tps, app.EcuSetup().TPSCompensationChartData);

            app.Do("back");
            OpenGraph<WaterTempCompGraphPage>(app, "waterTempCompGraphMenuItem");
            // The timing table on the same page must not change while the fuel curve is tuned.
            byte[] timing = app.EcuSetup().WaterTemperatureTimingChartData;
            app.Do("pick tuningModePicker 1", "tap tuneUpImage");
            WaitForTable(app, s => s.WaterTemperatureFuelChartData, Enumerable.Repeat((byte)101, 18).ToArray());
            Assert.Equal(timing, app.EcuSetup().WaterTemperatureTimingChartData);
            // After a switch to the timing curve, with mode 1 still chosen, one tap down lowers
            // all 18 bytes to 99.
            app.Do("tap timingImage", "tap tuneDownImage");
            WaitForTable(app, s => s.WaterTemperatureTimingChartData, Enumerable.Repeat((byte)99, 18).ToArray());
        }

        // Starts the app, makes these setup settings on the ECU stand-in before connecting, and connects over Wi-Fi.
        // Then it waits, as a user waits for the live values, until the poll loop has read the device's start status
        // (250): a change queued before that is taken for one made before a restart, and MainPage asks to upload or download.
        static AppDriver Connect(params (int Index, int Value)[] settings)
        {
            // The driver is created outside the try so that the catch can dispose it before the
            // exception goes on to the test.
            var app = new AppDriver();
            try
            {
                // Each pair is sent as request 0xE6 with its index and value cast to bytes.
                foreach (var (index, value) in settings)
                    app.EcuRequest(0xE6, (byte)index, (byte)value);
                // These writes are made before ConnectWifi, so the connection starts with them
                // already on the device.
                app.ConnectWifi();
                return app;
            }
            catch
            {
                app.Dispose();
                throw;
            }
        }

        static void OpenGraph<T>(AppDriver app, string menuItem) where T : Page
        {
            // The landscape grid is awaited before any series is read by the test.
            app.Open<T>(menuItem);
            app.WaitFor(() => app.Find<Grid>("horizontalGridView").IsVisible, "the graph in landscape");
        }

        // Opens the page, moves the cursor to the second point and tunes it up; the curve, in the table's bytes, must move by
        // one there and reach the ECU stand-in's setup RAM through MainPage's poll loop.
        static AppDriver TuneUp<T>(string menuItem, string series, Func<SetupTable, byte[]> table, Func<double, double> encode,
            (int, int)[] settings = null, int taps = 1, string cursor = "adjustmentOverLay") where T : Page
        {
            // No settings given means an empty array, so Connect writes nothing.
            var app = Connect(settings ?? new (int, int)[0]);
            try
            {
                OpenGraph<T>(app, menuItem);
                byte[] before = table(app.EcuSetup());
                // Mode 0 and one tap right put the cursor on point 1, whose X the next line
                // checks.
                app.Do("pick tuningModePicker 0", "tap tuneRightImage");
                Assert.Equal(PointsX(app, series)[1], Cursor(app, cursor));
                for (int i = 0; i < taps; i++)
                    app.Do("tap tuneUpImage");
                // The whole curve, not only point 1, is re-encoded at the table's length. This
                // becomes the expected table.
                byte[] shown = Table(Ys(app, series), encode, before.Length);
                // For example, a byte of 44 before the tap must read 45 in the shown curve.
                Assert.Equal(before[1] + 1, shown[1]);
                WaitForTable(app, table, shown);
                return app;
            }
            catch
            {
                app.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The series is read inside Host.Invoke; ItemsSource is cast to ChartDataPoint items and
        /// their Y values are copied to an array.
        /// </summary>
        static double[] Ys(AppDriver app, string series) =>
            app.Host.Invoke(() => ((IEnumerable<ChartDataPoint>)app.Find<Series>(series).ItemsSource).Select(p => p.Y).ToArray());

        /// <summary>
        /// The same as Ys, but it takes the X values, which tests compare with the cursor's
        /// position.
        /// </summary>
        static double[] PointsX(AppDriver app, string series) =>
            app.Host.Invoke(() => ((IEnumerable<ChartDataPoint>)app.Find<Series>(series).ItemsSource).Select(p => p.X).ToArray());

        // The X of a vertical line series (the cursor, an overlay, a marker); NaN while it has no points.
        static double Cursor(AppDriver app, string series) =>
            app.Host.Invoke(() => ((IEnumerable<ChartDataPoint>)app.Find<Series>(series).ItemsSource)?.FirstOrDefault()?.X ?? double.NaN);

        // A curve as its table holds it; points past the curve are 0.
        static byte[] Table(double[] ys, Func<double, double> encode, int length)
        {
            // Bytes past ys stay at their default 0.
            var bytes = new byte[length];
            for (int i = 0; i < ys.Length; i++)
                bytes[i] = Convert.ToByte(encode(ys[i]));
            return bytes;
        }

        // Waits until the poll loop has sent the write that puts this table into the ECU stand-in's setup RAM.
        static void WaitForTable(AppDriver app, Func<SetupTable, byte[]> table, byte[] expected)
        {
            // The wait allows 15000 ms for the poll loop to send the write.
            app.Host.WaitFor(() => table(app.EcuSetup()).SequenceEqual(expected), 15000);
            // The check is repeated as an Assert, so a table that never matched fails with both
            // arrays shown.
            Assert.Equal(expected, table(app.EcuSetup()));
        }
    }
}
