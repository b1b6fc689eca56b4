/*
 * Draws the cruise timing compensation curves for low and high manifold pressure from the
 * connected device's setup table, over a pressure axis sized from the table's MapScale. The
 * manifoldPressureHighImage background is the selection state. It decides which curve BindGraph
 * builds when show-all is off, which series SelectedSeries hands to GraphTuning, and the title and
 * label colour. BindGraph rescales the X axis, fills Series 0 and 1, creates the cursor once and
 * refreshes the label. It runs at construction and on each "ReloadPage" message while the page is
 * shown. Tuning taps edit through GraphTuning, refresh the label and await SendAdjustMapData.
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
    // The constructor MainPage calls, the fields CruiseTimingGraphPage.xaml.cs builds and the graph routines the page lacked,
    // written after the sibling graph pages: two curves as in WaterTempCompGraphPage, over the manifold pressure as in
    // LambdaTargetVoltsManPresGraphPage (32 points from 0 to MapScale / 10 bar, Y = byte - 100).
    public partial class CruiseTimingGraphPage : ContentPage
    {
        private Grid horizontalGridView;
        private Label title;
        private Image connectionStatusImage;
        private Label infoLabel;
        private Image manifoldPressureLowImage;
        private Image manifoldPressureHighImage;
        private XamDataChart chart;
        private NumericXAxis XAxis;
        private NumericYAxis YAxis;
        /// <summary>
        /// The curves are reached through chart.Series by index, so the chart's series order, not
        /// these fields, decides which list a tap edits.
        /// </summary>
        private ScatterLineSeries lowPressureSeries;
        private ScatterLineSeries highPressureSeries;
        private ScatterLineSeries adjustmentOverLay;
        private ScatterLineSeries realTimeOverLay;
        private Image showHideImage;
        private Picker tuningModePicker;
        private Grid verticalGridView;
        private Image rotateDeviceImage;

        /// <summary>
        /// Seeded from Width and Height, which are -1 before layout in Xamarin.Forms, so the first
        /// real size allocation runs UpdateLayout.
        /// </summary>
        double width = 0;
        double height = 0;

        private Action<string> SetActiveRealTimePageCallback;
        private Action FlashWriteCallback;
        private Action<byte[]> GraphWriteCallback;

        public CruiseTimingGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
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
                // The page opens on the low-pressure curve. This file's code only ever tests the
                // high image, so any colour other than LimeGreen there means low.
                manifoldPressureLowImage.BackgroundColor = Color.LimeGreen;
                manifoldPressureHighImage.BackgroundColor = Color.Transparent;
                // Show-all and the tuning mode come from the view model, restoring what the user
                // last chose.
                showHideImage.BackgroundColor = vm.ShowAllGraphLines ? Color.LimeGreen : Color.Transparent;
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;

                BindGraph();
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
                // Hands "ChartsPage" back to the owner as the active page and stops reacting to
                // "ReloadPage" while the page is hidden.
                SetActiveRealTimePageCallback("ChartsPage");
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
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
                // Any "ReloadPage" message, whatever its sender or argument, rebinds the curves on
                // the main thread.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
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

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                // Layout is only recomputed on a real size change.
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
            // Landscape shows the horizontal grid. Portrait or square shows the vertical grid with
            // the rotate animation playing.
            horizontalGridView.IsVisible = width > height;
            verticalGridView.IsVisible = width <= height;
            rotateDeviceImage.IsAnimationPlaying = width <= height;
        }

        // Series[0] low pressure, Series[1] high pressure, Series[2] the adjustment cursor.
        private int SelectedSeries()
        {
            return manifoldPressureHighImage.BackgroundColor == Color.LimeGreen ? 1 : 0;
        }

        void BindGraph()
        {
            try
            {
                List<ChartDataPoint> lowPoints = new List<ChartDataPoint>();
                List<ChartDataPoint> highPoints = new List<ChartDataPoint>();
                bool showAll = showHideImage.BackgroundColor != Color.Transparent;
                bool highSelected = manifoldPressureHighImage.BackgroundColor == Color.LimeGreen;
                // MapScale is divided by 10 to give the pressure range in bar. The X axis is
                // resized to it on every bind, with 0.1 bar between gridlines.
                double mapRange = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MapScale) / 10;

                XAxis.MaximumValue = mapRange;
                XAxis.Interval = 0.1;
                if (highSelected)
                {
                    infoLabel.TextColor = Color.Red;
                    title.Text = "Cruise Timing Graph - High Manifold Pressure";
                }
                else
                {
                    infoLabel.TextColor = Color.Blue;
                    title.Text = "Cruise Timing Graph - Low Manifold Pressure";
                }

                // Only the selected curve is built unless show-all is on. The other curve gets an
                // empty list and draws nothing.
                if (showAll || !highSelected)
                {
                    byte[] data = App.SharedConnectedDevice.SetupTableData.ManifoldPressureChartDataLowData;
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Points are spaced evenly as X = mapRange / count * i, so the last point
                        // stops one step short of mapRange. With MapScale 20 and 32 bytes the step
                        // is 0.0625 bar and the last X is 1.9375. Y is the byte minus 100, so 97
                        // becomes -3.
                        lowPoints.Add(new ChartDataPoint(mapRange / data.Length * i, Convert.ToDouble(data[i]) - 100));
                    }
                }

                if (showAll || highSelected)
                {
                    byte[] data = App.SharedConnectedDevice.SetupTableData.ManifoldPressureChartDataHighData;
                    for (int i = 0; i < data.Length; i++)
                    {
                        // The high table gets the same spacing, computed from its own length.
                        highPoints.Add(new ChartDataPoint(mapRange / data.Length * i, Convert.ToDouble(data[i]) - 100));
                    }
                }

                // Fresh lists on every bind show the device table's current values in place of any
                // earlier edits.
                chart.Series[0].ItemsSource = lowPoints;
                chart.Series[1].ItemsSource = highPoints;

                // The cursor is created once, at the X axis minimum across the full Y range, and
                // kept afterwards. If a reload shrinks mapRange below the cursor's X,
                // SetGraphInfoLabel finds no point, tracks an error and leaves the label
                // unchanged.
                if (chart.Series[2].ItemsSource == null)
                {
                    chart.Series[2].ItemsSource = new List<ChartDataPoint>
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
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[2].ItemsSource;
                // Picks the first point at or right of the cursor's X, which is the cell the
                // cursor stands on.
                ChartDataPoint point = points.First(x => x.X >= adjustmentPoints[0].X);

                // Pressure is shown to two decimals and timing is rounded to whole degrees.
                infoLabel.Text = "Pressure: " + Math.Round(point.X, 2) + " Bar; Timing Compensation: " + Math.Round(point.Y) + "°";
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// This is async void, so failures from GraphTuning or SendAdjustMapData are only seen by
        /// this catch.
        /// </summary>
        private async void Tune(double step)
        {
            try
            {
                // The tuning mode is read from the picker at tap time, and 2 names the cursor
                // series.
                GraphTuning.Tune(chart, SelectedSeries(), 2, tuningModePicker.SelectedIndex, YAxis, step);
                SetGraphInfoLabel();
                await SendAdjustMapData();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneUp_Tapped(object sender, EventArgs e)
        {
            Tune(1);
        }

        private void tuneDown_Tapped(object sender, EventArgs e)
        {
            Tune(-1);
        }

        private void MoveAdjustmentPoint(int step)
        {
            try
            {
                // The label is refreshed only when MoveCursor returns true.
                if (GraphTuning.MoveCursor(chart, SelectedSeries(), 2, YAxis, step))
                    SetGraphInfoLabel();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneLeft_Tapped(object sender, EventArgs e)
        {
            MoveAdjustmentPoint(-1);
        }

        private void tuneRight_Tapped(object sender, EventArgs e)
        {
            MoveAdjustmentPoint(1);
        }

        private void showHideImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)BindingContext;
                // Inverts show-all based on the image colour, then recolours the image from the
                // flag so both agree before BindGraph reads the image.
                vm.ShowAllGraphLines = showHideImage.BackgroundColor == Color.Transparent;
                showHideImage.BackgroundColor = vm.ShowAllGraphLines ? Color.LimeGreen : Color.Transparent;
                BindGraph();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
