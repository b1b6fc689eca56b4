/*
 * Draws a fuel-load graph from the connected device's setup table and fills a settings panel from
 * its limit table. The constructor stores the callbacks, sets the toggle images and pickers, then
 * runs BindGraph and BuildSettings. While the page is shown, a "ReloadPage" message reruns both on
 * the main thread; OnDisappearing removes that handler and passes "ChartsPage" to the callback.
 * The toggle state is kept in the background colours of fuelingImage and showHideImage, which
 * BindGraph reads to pick curves and axes. OnSizeAllocated switches between the horizontal and
 * vertical grids as the orientation changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
    // The constructor MainPage calls, the fields and the graph binding the page lacked, written after the sibling graph
    // pages (curves over 0..MapScale / 10 bar as in FuelSetpointGraphPage, settings bounded by the limit table as in
    // TimingMatrixPage). The encodings are the inverse of SendToFile's and of the split-fuel handlers'.
    public partial class FuelLoadGraphPage : ContentPage
    {
        /// <summary>
        /// The last allocated size, kept so that OnSizeAllocated redoes the layout only when the
        /// size really changes.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Cleared when a reload is requested, and set again only when BuildSettings finishes
        /// without throwing.
        /// </summary>
        private bool loadCompleted = false;

        private Action<string> SetActiveRealTimePageCallback;
        private Action FlashWriteCallback;
        private Action<byte, byte, byte> ThreePartWriteCallback;
        private Action<byte[]> GraphWriteCallback;

        public FuelLoadGraphPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            try
            {
                InitializeComponent();
                BindingContext = vm;
                SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                GraphWriteCallback = graphWriteCallback;
                width = Width;
                height = Height;
                // These colours are the toggle state: BindGraph treats LimeGreen on fuelingImage
                // as the MAP curve being selected, and any non-transparent showHideImage as
                // showing all lines.
                fuelingImage.BackgroundColor = Color.LimeGreen;
                microImage.BackgroundColor = Color.Transparent;
                showHideImage.BackgroundColor = vm.ShowAllGraphLines ? Color.LimeGreen : Color.Transparent;
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;
                splitFuelPicker.SelectedIndex = 0;

                // Each method catches and logs its own exceptions, so a failed graph still lets
                // the settings panel be built.
                BindGraph();
                BuildSettings();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Subscribing here and unsubscribing in OnDisappearing ties the reload handler to
                // the time the page is shown.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    loadCompleted = false;
                    // Rebuilding touches controls, so the work is queued onto the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BindGraph();
                        BuildSettings();
                    });
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                SetActiveRealTimePageCallback("ChartsPage");
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                // The parameters shadow the fields, so this. is needed, and an unchanged size
                // skips the relayout.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void UpdateLayout()
        {
            // A square size counts as portrait, which shows the vertical grid and plays the
            // rotate-device animation.
            horizontalGridView.IsVisible = width > height;
            verticalGridView.IsVisible = width <= height;
            rotateDeviceImage.IsAnimationPlaying = width <= height;
        }

        // Series[0] micro-fuel curve, Series[1] MAP fuel curve, Series[2..6] the five split-fuel markers,
        // Series[7] the adjustment cursor.
        void BindGraph()
        {
            try
            {
                SetupTable setup = App.SharedConnectedDevice.SetupTableData;
                // For example, a MapScale of 30 gives an X axis of 0 to 3.0.
                double mapRange = Convert.ToDouble(setup.MapScale) / 10;
                bool showAll = showHideImage.BackgroundColor != Color.Transparent;
                bool fuelSelected = fuelingImage.BackgroundColor == Color.LimeGreen;
                bool percentMode = setup.FuelTuningMode == 4;

                XAxis.MaximumValue = mapRange;
                // FuelTuningMode 4 plots raw bytes, 0 to 255 for micro fuel and doubled to 0 to
                // 510 for MAP; other modes plot tenths, up to 25.5.
                YAxis.MaximumValue = percentMode ? (fuelSelected ? 510 : 255) : 25.5;
                title.Text = fuelSelected ? "Fuel Load Graph (MAP)" : "Fuel Load Graph (Micro Fuel)";

                List<ChartDataPoint> microPoints = new List<ChartDataPoint>();
                if (showAll || !fuelSelected)
                {
                    byte[] data = setup.MicroFuelVacuumCorrectionChartData;
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Point i sits at mapRange / n * i, so the last point stops short of the
                        // axis end: with 32 points and mapRange 3.0 the step is 0.09375 and the
                        // last x is 2.90625. Outside percent mode a byte of 120 plots as 12.0.
                        microPoints.Add(new ChartDataPoint(mapRange / data.Length * i, percentMode ? data[i] : data[i] / 10d));
                    }
                }

                List<ChartDataPoint> fuelPoints = new List<ChartDataPoint>();
                if (showAll || fuelSelected)
                {
                    byte[] data = setup.ManifoldVSFuelPressureChartData;
                    for (int i = 0; i < data.Length; i++)
                    {
                        // In percent mode MAP bytes are doubled, so 200 plots as 400, matching the
                        // 510 axis.
                        fuelPoints.Add(new ChartDataPoint(mapRange / data.Length * i, percentMode ? data[i] * 2d : data[i] / 10d));
                    }
                }

                chart.Series[0].ItemsSource = microPoints;
                chart.Series[1].ItemsSource = fuelPoints;

                int[] splits = { setup.FirstSplitFuel, setup.SecondSplitFuel, setup.ThirdSplitFuel, setup.FourthSplitFuel, setup.FifthSplitFuel };
                for (int i = 0; i < splits.Length; i++)
                {
                    // Converting to double first avoids integer division; a byte of 255 lands on
                    // the axis end, and 127 with a MapScale of 30 gives 1.494. Each marker is a
                    // vertical line from y 0 to 20.
                    double x = Convert.ToDouble(splits[i]) * setup.MapScale / 2550;
                    chart.Series[2 + i].ItemsSource = new List<ChartDataPoint> { new ChartDataPoint(x, 0), new ChartDataPoint(x, 20) };
                }

                // The cursor stands on the selected curve's point nearest to where it stood (the curves have 32 and 64 points).
                double cursorX = chart.Series[7].ItemsSource == null ? 0 : ((List<ChartDataPoint>)chart.Series[7].ItemsSource)[0].X;
                cursorX = (fuelSelected ? fuelPoints : microPoints).OrderBy(p => Math.Abs(p.X - cursorX)).First().X;
                // The cursor spans the Y bounds that were just set, so it follows a change of
                // tuning mode.
                chart.Series[7].ItemsSource = new List<ChartDataPoint>
                {
                    new ChartDataPoint(cursorX, YAxis.MinimumValue),
                    new ChartDataPoint(cursorX, YAxis.MaximumValue)
                };

                SetGraphInfoLabel();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        // The settings dialog: fuel offset (register 123, ms x 10) and fuel ratio (register 3), hidden or bounded by the limit table.
        void BuildSettings()
        {
            try
            {
                LimitTable limits = App.SharedConnectedDevice.LimitTableData;
                SetupTable setup = App.SharedConnectedDevice.SetupTableData;

                // Both bounds at 255 hide the control and equal bounds disable it; the limits are
                // applied only when it is both visible and enabled, but Value is assigned in every
                // case.
                fuelOffsetNumericUpDown.IsVisible = !(limits.FuelOffsetMin == 255 && limits.FuelOffsetMax == 255);
                fuelOffsetNumericUpDown.IsEnabled = limits.FuelOffsetMin != limits.FuelOffsetMax;
                if (fuelOffsetNumericUpDown.IsVisible && fuelOffsetNumericUpDown.IsEnabled)
                {
                    fuelOffsetNumericUpDown.Maximum = limits.FuelOffsetMax;
                    fuelOffsetNumericUpDown.Minimum = limits.FuelOffsetMin;
                }
                // The offset is stored in tenths, so a stored 25 shows as 2.5.
                fuelOffsetNumericUpDown.Value = setup.FuelOffset / 10d;

                fuelRatioNumericUpDown.IsVisible = !(limits.InjectorRatioMin == 255 && limits.InjectorRatioMax == 255);
                fuelRatioNumericUpDown.IsEnabled = limits.InjectorRatioMin != limits.InjectorRatioMax;
                if (fuelRatioNumericUpDown.IsVisible && fuelRatioNumericUpDown.IsEnabled)
                {
                    fuelRatioNumericUpDown.Maximum = limits.InjectorRatioMax;
                    fuelRatioNumericUpDown.Minimum = limits.InjectorRatioMin;
                }
                // The ratio is shown unscaled, unlike the offset.
                fuelRatioNumericUpDown.Value = setup.InjectorRatio;

                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
