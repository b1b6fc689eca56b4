/*
 * Draws a fuel RPM-compensation chart from the connected device's setup table and lets the user
 * nudge the selected curve up. Five compensation byte arrays become chart series 0..4, plotted
 * against RPM with each byte shown as a percentage offset of byte minus 100. Series 5 is a
 * vertical cursor, and the info label reports the selected curve's first point at or to the right
 * of that cursor. Which curve is selected, and whether all curves are shown, is stored only in the
 * background colours of the selector images, so those colours are shared state between the
 * constructor, BindGraph and the tuning handler. A "ReloadPage" message re-runs BindGraph while
 * the page is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;

namespace MyApp.Views.Graphs
{
    // The constructor MainPage calls and the graph routines the page lacked, written after the sibling graph pages:
    // five RPM compensation curves over 0..RPMRange as in LambdaTargetVoltsRPMCompGraphPage (32 points, Y = byte - 100),
    // tune up as the page's own tune down.
    public partial class FuelGraphPage : ContentPage
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated. A layout change is applied only when the size
        /// differs from these values.
        /// </summary>
        double width = 0;
        double height = 0;

        private Action<string> SetActiveRealTimePageCallback;
        private Action FlashWriteCallback;

        public FuelGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            try
            {
                InitializeComponent();
                BindingContext = vm;
                SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                FlashWriteCallback = flashWriteCallback;
                GraphWriteCallback = graphWriteCallback;
                width = Width;
                height = Height;
                // Lime green marks the selected curve, so the page opens on the Low curve (series
                // 0). Exactly one selector image should be lime green for SelectedSeries to be
                // meaningful.
                fuelRPMCompesationLowImage.BackgroundColor = Color.LimeGreen;
                fuelRPMCompesationLowCruiseImage.BackgroundColor = Color.Transparent;
                fuelRPMCompesationCruiseImage.BackgroundColor = Color.Transparent;
                fuelRPMCompesationHighCruiseImage.BackgroundColor = Color.Transparent;
                fuelRPMCompesationWOTImage.BackgroundColor = Color.Transparent;
                // A non-transparent background on this image is what BindGraph reads as "show all
                // curves".
                showHideImage.BackgroundColor = vm.ShowAllGraphLines ? Color.LimeGreen : Color.Transparent;
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;

                BindGraph();
            }
            catch (Exception ex)
            {
                // A failure is reported to App Center and the page is still created, possibly only
                // partly set up.
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Paired with the Unsubscribe in OnDisappearing, so the page holds at most one
                // "ReloadPage" handler while it is on screen.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // The chart is redrawn through the UI dispatcher, since the message handler
                    // has no guarantee of running on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BindGraph();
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
                // Hands the real-time target back to "ChartsPage" whenever this page is left.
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

                // Layout is redone only when the size really changes, because OnSizeAllocated can
                // fire repeatedly with the same values.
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
            // A square size counts as portrait: the vertical grid is shown and the rotate-device
            // animation plays.
            horizontalGridView.IsVisible = width > height;
            verticalGridView.IsVisible = width <= height;
            rotateDeviceImage.IsAnimationPlaying = width <= height;
        }

        // Series 0..4: low, low cruise, cruise, high cruise, WOT; Series[5] the adjustment cursor.
        private int SelectedSeries()
        {
            Image[] images = { fuelRPMCompesationLowImage, fuelRPMCompesationLowCruiseImage, fuelRPMCompesationCruiseImage, fuelRPMCompesationHighCruiseImage, fuelRPMCompesationWOTImage };
            // If no image is highlighted, FindIndex gives -1 and Math.Max turns that into 0, so
            // the result is always a valid index 0..4.
            return Math.Max(0, Array.FindIndex(images, image => image.BackgroundColor == Color.LimeGreen));
        }

        void BindGraph()
        {
            try
            {
                SetupTable setup = App.SharedConnectedDevice.SetupTableData;
                // The order here must match the series order 0..4 on the chart and the order of
                // the names array below.
                byte[][] curves =
                {
                    setup.LowCompensationPressureChartData, setup.LowCruiseCompensationPressureChartData, setup.CruiseCompensationPressureChartData,
                    setup.HighCruiseCompensationPressureChartData, setup.WOTCompensationPressureChartData
                };
                string[] names = { "Low", "Low Cruise", "Cruise", "High Cruise", "WOT" };
                int selected = SelectedSeries();
                bool showAll = showHideImage.BackgroundColor != Color.Transparent;

                title.Text = "Fuel Graph (" + names[selected] + ") - RPM Compensation";
                XAxis.MaximumValue = setup.RPMRange;

                for (int c = 0; c < curves.Length; c++)
                {
                    List<ChartDataPoint> points = new List<ChartDataPoint>();
                    // Hidden curves get an empty list instead of null, so later casts of their
                    // ItemsSource still succeed.
                    if (showAll || c == selected)
                    {
                        for (int i = 0; i < curves[c].Length; i++)
                        {
                            // Points are spaced RPMRange / length apart and start at 0, so the
                            // last point falls one step short of RPMRange. For example, with
                            // RPMRange 8000 and 32 bytes, point 1 has X = 250 and point 31 has X =
                            // 7750. A byte value of 110 plots as +10.
                            points.Add(new ChartDataPoint(Convert.ToDouble(setup.RPMRange) / curves[c].Length * i, Convert.ToDouble(curves[c][i]) - 100));
                        }
                    }
                    chart.Series[c].ItemsSource = points;
                }

                // The cursor is created only once, at the X axis minimum and spanning the full Y
                // range, so reloads keep its current position.
                if (chart.Series[5].ItemsSource == null)
                {
                    chart.Series[5].ItemsSource = new List<ChartDataPoint>
                    {
                        new ChartDataPoint(XAxis.MinimumValue, YAxis.MinimumValue),
                        new ChartDataPoint(XAxis.MinimumValue, YAxis.MaximumValue)
                    };
                }

                SetGraphInfoLabel();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void SetGraphInfoLabel()
        {
            try
            {
                List<ChartDataPoint> points = (List<ChartDataPoint>)chart.Series[SelectedSeries()].ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[5].ItemsSource;
                // First throws when no point lies at or right of the cursor X. That exception is
                // caught below, and the label keeps its old text.
                ChartDataPoint point = points.First(x => x.X >= adjustmentPoints[0].X);

                // Y is rounded to a whole percent, while X keeps up to two decimals.
                infoLabel.Text = "RPM: " + Math.Round(point.X, 2) + "; Compensation: " + Math.Round(point.Y) + "%";
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void tuneUp_Tapped(object sender, EventArgs e)
        {
            try
            {
                int tuneIndex = SelectedSeries();
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[tuneIndex].ItemsSource;
                double selectedValue = ((List<ChartDataPoint>)chart.Series[5].ItemsSource)[0].X;
                // Raised values are capped at the Y axis maximum in modes 0 to 3.
                double yMax = ((NumericYAxis)chart.Axes[1]).MaximumValue;
                double adjustment = 1;

                // Each tap raises the chosen points by 1, for example from +10 to +11. The picker
                // index selects which points change.
                switch (tuningModePicker.SelectedIndex)
                {
                    case 1: // all points
                        foreach (ChartDataPoint dataPoint in chartData)
                        {
                            dataPoint.Y = Math.Min(dataPoint.Y + adjustment, yMax);
                        }
                        break;
                    case 3: // points right of the cursor
                        foreach (ChartDataPoint dataPoint in chartData.Where(p => p.X >= selectedValue))
                        {
                            dataPoint.Y = Math.Min(dataPoint.Y + adjustment, yMax);
                        }
                        break;
                    case 2: // points left of the cursor
                        foreach (ChartDataPoint dataPoint in chartData.Where(p => p.X <= selectedValue))
                        {
                            dataPoint.Y = Math.Min(dataPoint.Y + adjustment, yMax);
                        }
                        break;
                    case 0: // the cursor's point
                        // This uses an exact X match, so nothing changes unless the cursor sits
                        // exactly on a data point's X. Take(1) limits the change to a single
                        // point.
                        foreach (ChartDataPoint dataPoint in chartData.Where(p => p.X == selectedValue).Take(1))
                        {
                            dataPoint.Y = Math.Min(dataPoint.Y + adjustment, yMax);
                        }
                        break;
                    case 4: // all to the cursor's value
                        // Mode 4 flattens the whole curve to the Y of the cursor's point without
                        // applying the yMax cap. If the cursor is between points, nothing changes.
                        ChartDataPoint cursorPoint = chartData.Find(p => p.X == selectedValue);
                        if (cursorPoint != null)
                        {
                            foreach (ChartDataPoint data in chartData)
                            {
                                data.Y = cursorPoint.Y;
                            }
                        }
                        break;
                }

                // The same list, with its Y values changed in place, is assigned back to the
                // series.
                chart.Series[tuneIndex].ItemsSource = chartData;

                SetGraphInfoLabel();
                // The label is refreshed before awaiting OnImageReleased, so it shows the new
                // value first.
                await OnImageReleased(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
