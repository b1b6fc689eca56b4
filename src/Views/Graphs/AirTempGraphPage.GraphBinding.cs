/*
 * Draws one of two air-temperature compensation curves, fuel or timing, from the connected
 * device's setup table and lets the user move a cursor along it and tune it. The fuelingImage
 * background is the page's selection state. It decides which curve BindGraph builds when show-all
 * is off, which series index SelectedSeries hands to GraphTuning, and the label's text and
 * colours. BindGraph fills Series 0 and 1, creates the cursor series once and refreshes the info
 * label. It runs at construction and on every "ReloadPage" message while the page is shown. Tuning
 * taps go through GraphTuning, then refresh the label and await WriteData.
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
    // The constructor MainPage calls, the fields AirTempGraphPage.cs builds and the graph routines the page lacked,
    // written after WaterTempCompGraphPage (the same fuel/timing curves over -40..130 °C, 18 points).
    public partial class AirTempGraphPage : ContentPage
    {
        private Label title;
        private Image connectionStatusImage;
        private Grid horizontalGridView;
        private Label infoLabel;
        private Image fuelingImage;
        private Image timingImage;
        private XamDataChart chart;
        private NumericXAxis XAxis;
        private NumericYAxis YAxis;
        /// <summary>
        /// Code here reaches the curves through chart.Series by index, not through these fields, so
        /// the chart's series order decides which list a tap edits.
        /// </summary>
        private ScatterLineSeries dataTimingSeries;
        private ScatterLineSeries dataFuelSeries;
        private ScatterLineSeries adjustmentOverLay;
        private ScatterLineSeries realTimeOverLay;
        private Image showHideImage;
        private Picker tuningModePicker;
        private Grid verticalGridView;
        private Image rotateDeviceImage;

        /// <summary>
        /// Last size seen by OnSizeAllocated. The constructor seeds it from Width and Height, which
        /// Xamarin.Forms reports as -1 before layout, so the first real allocation differs and runs
        /// UpdateLayout.
        /// </summary>
        double width = 0;
        double height = 0;

        /// <summary>
        /// Callbacks handed in by the constructor. SetActiveRealTimePageCallback is invoked with
        /// "ChartsPage" each time the page disappears.
        /// </summary>
        private Action<string> SetActiveRealTimePageCallback;
        private Action FlashWriteCallback;
        private Action<byte[]> GraphWriteCallback;

        public AirTempGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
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
                // The page opens on the fuel curve. SelectedSeries and BindGraph both test this
                // background, so it must be set before the first BindGraph.
                fuelingImage.BackgroundColor = Color.LimeGreen;
                timingImage.BackgroundColor = Color.Transparent;
                // Show-all and the tuning mode are restored from the view model, so the user's
                // last choice carries over to a new page.
                showHideImage.BackgroundColor = vm.ShowAllGraphLines ? Color.LimeGreen : Color.Transparent;
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;

                BindGraph();
            }
            catch (Exception ex)
            {
                // A failure during setup is reported to App Center and swallowed, so the caller
                // gets a page that may be only partly set up instead of an exception.
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Subscribing here and unsubscribing in OnDisappearing limits rebinding to while
                // the page is shown. Sender and argument are ignored: any "ReloadPage" message
                // rebuilds the curves from the device table.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // The rebind touches the chart and labels, so it is queued to the main thread
                    // whichever thread sent the message.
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
                // Tells the owner that "ChartsPage" is the active page again.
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

                // Only a real size change reruns UpdateLayout. Repeated allocations at the same
                // size are ignored.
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
            // Landscape (width > height) shows the horizontal grid. Portrait, and an exactly
            // square size, shows the vertical grid and plays the rotate-device animation instead.
            horizontalGridView.IsVisible = width > height;
            verticalGridView.IsVisible = width <= height;
            rotateDeviceImage.IsAnimationPlaying = width <= height;
        }

        // Series[0] timing, Series[1] fuel, Series[2] the adjustment cursor.
        private int SelectedSeries()
        {
            // Any background other than LimeGreen on the fuel image means timing. BindGraph, the
            // label and the tuning code must all test this same image to agree on the selected
            // curve.
            return fuelingImage.BackgroundColor == Color.LimeGreen ? 1 : 0;
        }

        void BindGraph()
        {
            try
            {
                List<ChartDataPoint> fuelChannel = new List<ChartDataPoint>();
                List<ChartDataPoint> timingChannel = new List<ChartDataPoint>();
                // Show-all is read from the image colour, not the view model. showHideImage_Tapped
                // keeps the two in step.
                bool showAll = showHideImage.BackgroundColor != Color.Transparent;
                bool fuelSelected = fuelingImage.BackgroundColor == Color.LimeGreen;

                if (fuelSelected)
                {
                    infoLabel.TextColor = Color.Blue;
                    title.Text = "Air Temperature Graph - Fuel Compensation %";
                    YAxis.Title = "Fuel Compensation %";
                    YAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Blue);
                    XAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Blue);
                }
                else
                {
                    infoLabel.TextColor = Color.Red;
                    title.Text = "Air Temperature Graph - Timing Compensation °";
                    YAxis.Title = "Timing Compensation °";
                    YAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Red);
                    XAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Red);
                }

                // Each table byte is one 10 °C step from -40 and carries an offset of 100. For
                // example, index 2 holding 105 becomes the point (-20, 5).
                int temperature = -40;
                // A curve that is neither selected nor shown by show-all is left as an empty list,
                // so its series draws nothing.
                if (showAll || fuelSelected)
                {
                    foreach (byte point in App.SharedConnectedDevice.SetupTableData.AirTemperatureFuelChartData)
                    {
                        fuelChannel.Add(new ChartDataPoint(temperature, Convert.ToDouble(point) - 100));
                        temperature += 10;
                    }
                }

                // The temperature restarts at -40 so the timing points share the fuel points' X
                // positions.
                temperature = -40;
                if (showAll || !fuelSelected)
                {
                    foreach (byte point in App.SharedConnectedDevice.SetupTableData.AirTemperatureTimingChartData)
                    {
                        timingChannel.Add(new ChartDataPoint(temperature, Convert.ToDouble(point) - 100));
                        temperature += 10;
                    }
                }

                // Every bind assigns fresh lists read again from the device table. Any earlier
                // edits to the previous lists are no longer displayed.
                chart.Series[0].ItemsSource = timingChannel;
                chart.Series[1].ItemsSource = fuelChannel;

                // The cursor is created only on the first bind: a vertical line at the X axis
                // minimum spanning the full Y range. Later binds keep it, so its position survives
                // curve switches and reloads.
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
                // The casts assume the series sources are the List<ChartDataPoint> instances that
                // BindGraph assigned.
                List<ChartDataPoint> points = (List<ChartDataPoint>)chart.Series[SelectedSeries()].ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[2].ItemsSource;
                // The label describes the first point at or right of the cursor's X. If no point
                // qualifies, First throws, the error is tracked and the label keeps its old text.
                ChartDataPoint point = points.First(x => x.X >= adjustmentPoints[0].X);

                // Fuel is rounded to a whole percent and timing to two decimals.
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    infoLabel.Text = "Temperature: " + Math.Round(point.X, 2) + " °C; Fuel Compensation: " + Math.Round(point.Y) + "%";
                }
                else
                {
                    infoLabel.Text = "Temperature: " + Math.Round(point.X, 2) + " °C; Timing Compensation: " + Math.Round(point.Y, 2) + "°";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// This is async void, so a failure, including one from WriteData, can only be observed by
        /// this catch.
        /// </summary>
        private async void Tune(double step, int mode)
        {
            try
            {
                // Passes the selected curve's index, 2 as the cursor series, the mode and the
                // step. The label is refreshed from the edited list before WriteData is awaited.
                GraphTuning.Tune(chart, SelectedSeries(), 2, mode, YAxis, step);
                SetGraphInfoLabel();
                await WriteData();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneUp_Tapped(object sender, EventArgs e)
        {
            // Up and down use steps of +1 and -1 with whatever mode the picker shows at tap time.
            Tune(1, tuningModePicker.SelectedIndex);
        }

        private void tuneDown_Tapped(object sender, EventArgs e)
        {
            Tune(-1, tuningModePicker.SelectedIndex);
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
                // Tapping inverts show-all: a transparent image means lines are hidden, so the new
                // flag is true. The image is then recoloured from the flag so that image and view
                // model agree before BindGraph reads the colour.
                vm.ShowAllGraphLines = showHideImage.BackgroundColor == Color.Transparent;
                showHideImage.BackgroundColor = vm.ShowAllGraphLines ? Color.LimeGreen : Color.Transparent;
                BindGraph();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        // Flattens the selected curve to the value at the cursor.
        private void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            // Uses step 0 with mode 4 whatever the picker shows.
            Tune(0, 4);
        }
    }
}
