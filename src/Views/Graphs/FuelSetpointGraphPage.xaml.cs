/*
 * Shows the fuel pressure setpoint table of the connected device as an editable chart and sends
 * each edit back to it. BindGraph turns the setup table's bytes into chart series 0, and series 1
 * holds a vertical cursor line. The left and right handlers move that cursor from point to point.
 * The up, down and initialise handlers change point heights according to the picker's tuning mode.
 * Then WriteGraphChange packs the heights back into the shared setup table and a 13-byte buffer
 * for GraphWriteCallback. A "ReloadPage" message, subscribed only while the page is showing,
 * rebuilds the chart from the shared data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp.Models;
using Infragistics.XamarinForms.Controls.Charts;
using System.Linq;
using MyApp.ViewModels;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelSetpointGraphPage : ContentPage
    {
        /// <summary>
        /// Last page size seen by OnSizeAllocated, so the layout switch runs only when the size
        /// really changes.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Called on disappearing with "ChartsPage"; the page itself never reads what that call
        /// does.
        /// </summary>
        Action<string> SetActiveRealTimePageCallback;
        Action FlashWriteCallback;
        /// <summary>
        /// Receives the 13-byte buffer built in WriteGraphChange after every height edit.
        /// </summary>
        Action<byte[]> GraphWriteCallback;

        /// <summary>
        /// Every step runs inside one try block, so an exception is logged and the rest of setup is
        /// skipped. For example, if the picker index throws, BindGraph never runs and the chart
        /// stays empty until a "ReloadPage" message arrives.
        /// </summary>
        public FuelSetpointGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            
            try
            {
                InitializeComponent();
                BindingContext = vm;
                SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                FlashWriteCallback = flashWriteCallback;
                GraphWriteCallback = graphWriteCallback;
                // Whatever size the page reports at this point is the baseline that
                // OnSizeAllocated compares against.
                width = this.Width;
                height = this.Height;
                // Restores the tuning mode kept in the view model, which
                // tuningModePicker_SelectedIndexChanged writes back on each change.
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;
                BindGraph();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The handler can be called from any thread, so the rebuild is sent to the main
                // thread before it touches chart controls.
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
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Subscribing in OnAppearing and unsubscribing here means a reload message only
                // rebuilds the chart while the page is showing.
                SetActiveRealTimePageCallback("ChartsPage");
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // Calls repeat during layout; comparing with the stored size stops UpdateLayout
                // from running again for an unchanged size.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        void UpdateLayout()
        {
            try
            {
                // Width greater than height counts as landscape. A square size (width equal to
                // height) falls to the portrait branch.
                if (width > height)
                {
                    horizontalGridView.IsVisible = true;
                    verticalGridView.IsVisible = false;
                    rotateDeviceImage.IsAnimationPlaying = false;
                }
                else
                {
                    horizontalGridView.IsVisible = false;
                    verticalGridView.IsVisible = true;
                    // The rotate-device animation plays only while the portrait grid is visible.
                    rotateDeviceImage.IsAnimationPlaying = true;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// X axis runs up to MapScale / 10, with gridlines every 0.2, and Y runs up to 7 with
        /// gridlines every 0.5. Each byte of FuelPressureSetPointChartData becomes one point: X =
        /// MapScale / 10 / 12 × index and Y = byte / 10. Example: MapScale 30 gives points 0.25
        /// apart (0, 0.25, … 2.75 for 12 bytes), and a byte of 35 plots as 3.5.
        /// </summary>
        void BindGraph()
        {
            try
            {
                var dataSource = new List<ChartDataPoint>();
                ((NumericXAxis)chart.Axes[0]).MaximumValue = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MapScale) / 10;
                ((NumericXAxis)chart.Axes[0]).Interval = 0.2;
                ((NumericYAxis)chart.Axes[1]).MaximumValue = 7;
                ((NumericYAxis)chart.Axes[1]).Interval = 0.5;
                var a = 0;

                foreach (var chartData in App.SharedConnectedDevice.SetupTableData.FuelPressureSetPointChartData)
                {
                    // Dividing by 12 spreads the points evenly over the axis width. The index-11
                    // point lands one step short of MapScale / 10, not on it.
                    dataSource.Add(new ChartDataPoint(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MapScale) / 10 / 12 * Convert.ToDouble(a), Convert.ToDouble(chartData) / 10));
                    a += 1;
                }

                // A new list is built on each call, so a reload drops any edited points that were
                // never written to the setup table.
                chart.Series[0].ItemsSource = dataSource;

                // The cursor line is created only on the first bind, at the X axis minimum. Later
                // reloads keep the cursor where the user moved it.
                if (chart.Series[1].ItemsSource == null)
                {
                    var dataSource2 = new List<ChartDataPoint>
                    {
                        new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue, ((NumericYAxis)chart.Axes[1]).MinimumValue),
                        new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue, ((NumericYAxis)chart.Axes[1]).MaximumValue)
                    };
                    chart.Series[1].ItemsSource = dataSource2;
                }
                SetGraphInfoLabel();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Reverses BindGraph's scaling. Each point's Y × 10 goes through Convert.ToByte, which
        /// rounds to the nearest whole number. So 3.6, stored as 3.5 + 0.1, becomes 36 and not 35.
        /// A value outside 0–255 throws OverflowException, which the catch logs, and nothing is
        /// sent.
        /// </summary>
        public async Task WriteGraphChange()
        {
            try
            {
                // Replaces the shared array rather than editing it in place, so a later BindGraph
                // reads the values written here.
                App.SharedConnectedDevice.SetupTableData.FuelPressureSetPointChartData = new byte[12];
                var b = 0;
                foreach (var data in (List<ChartDataPoint>)chart.Series[0].ItemsSource)
                {
                    App.SharedConnectedDevice.SetupTableData.FuelPressureSetPointChartData[b] = Convert.ToByte(data.Y * 10);
                    b += 1;
                }
                // Layout is byte 0 = 216 followed by the 12 table bytes in point order.
                var bytesToWrite = new byte[13];
                bytesToWrite[0] = Convert.ToByte(216);
                var a = 1;
                foreach (var data in App.SharedConnectedDevice.SetupTableData.FuelPressureSetPointChartData)
                {
                    bytesToWrite[a] = data;
                    a += 1;
                }
                // The buffer is always 13 bytes long, so this test always passes.
                if (bytesToWrite.Length > 1)
                {
                    GraphWriteCallback(bytesToWrite);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Label shows the first point whose X is at or right of the cursor. If no point qualifies,
        /// First throws InvalidOperationException, which is logged, and the label keeps its old
        /// text.
        /// </summary>
        public void SetGraphInfoLabel()
        {
            try
            {
                var a = 0;
                var dataPoints = (List<ChartDataPoint>)chart.Series[a].ItemsSource;
                var adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;
                var displayData = dataPoints.First(x => x.X >= adjustmentPoints[0].X);
                infoLabel.Text = $"Manifold Pressure: {Math.Round(displayData.X, 2)} Bar; Fuel Pressure: {Math.Round(displayData.Y, 2)} Bar";
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Step is 0.1 when the increment button shows the decimal-decrease icon, and 1.0
        /// otherwise. Which points get raised depends on the tuning mode index: 0 = the point under
        /// the cursor, 1 = every point, 2 = points at or left of the cursor, 3 = points at or right
        /// of it, 4 = every point set to the cursor point's height. Any result is capped at the Y
        /// axis maximum (7). Example: 6.5 + 1.0 becomes 7, not 7.5.
        /// </summary>
        async void tuneUp_Tapped(object sender, EventArgs e)
        {
            try
            {
                var seriesIndex = 0;
                var dataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;
                var adjustmentPoint = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0];
                var maximumValue = ((NumericYAxis)chart.Axes[1]).MaximumValue;
                var value = 1.0;

                // Reads the step size from the icon's ToString text, so the literal must match
                // what fuelPumpTargetPressureIncrementButton_Tapped sets.
                if (fuelPumpTargetPressureIncrementButtonImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    value = 0.1;
                }

                var tuningModeSelectedIndex = tuningModePicker.SelectedIndex;

                switch (tuningModeSelectedIndex)
                {
                    case 1:
                        foreach (var p in dataPoints)
                        {
                        if (p.Y + value <= maximumValue)
                            {
                                p.Y += value;
                            }
                            else
                        {
                                p.Y = maximumValue;
                            }
                        }
                        break;
                    case 3:
                        foreach (var p in dataPoints)
                        {
                        if (p.X >= adjustmentPoint.X)
                            {
                            if (p.Y + value <= maximumValue)
                                {
                                    p.Y += value;
                                }
                                else
                                {
                                    p.Y = maximumValue;
                                }
                            }
                        }
                        break;
                    case 2:
                        foreach (var p in dataPoints)
                        {
                        if (p.X <= adjustmentPoint.X)
                            {
                            if (p.Y + value <= maximumValue)
                                {
                                    p.Y += value;
                                }
                                else
                                {
                                    p.Y = maximumValue;
                                }
                            }
                        }
                        break;
                    case 0:
                        foreach (var p in dataPoints)
                        {
                            // Exact double comparison works because cursor X values set by
                            // tuneLeft and tuneRight are copied from data points. If no point
                            // matches, nothing changes, yet the table is still written.
                            if (p.X == adjustmentPoint.X)
                            {
                                if (p.Y + value <= maximumValue)
                                {
                                    p.Y += value;
                                }
                                else
                                {
                                    p.Y = maximumValue;
                                }
                                break;
                            }
                        }
                        break;
                    // Mode 4 ignores the step and the cap; it only copies heights, so it acts the
                    // same as initialiseGraph_Tapped.
                    case 4:
                        foreach (var p in dataPoints)
                        {
                            if (p.X == adjustmentPoint.X)
                            {
                                foreach (var p2 in dataPoints)
                                {
                                    p2.Y = p.Y;
                                }
                                break;
                            }
                        }
                        break;
                }
                // Assigns back the same list whose points were just edited in place.
                chart.Series[seriesIndex].ItemsSource = dataPoints;
                SetGraphInfoLabel();
                // Every tap sends the whole table, not just the changed points.
                await WriteGraphChange();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Mirror of tuneUp_Tapped. Heights drop by the step and are floored at the Y axis minimum,
        /// not capped at the maximum. The mode meanings are the same.
        /// </summary>
        async void tuneDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                var seriesIndex = 0;
                var dataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;
                var adjustmentPoint = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0];
                var minimumValue = ((NumericYAxis)chart.Axes[1]).MinimumValue;
                var value = 1.0;

                if (fuelPumpTargetPressureIncrementButtonImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    value = 0.1;
                }

                var tuningModeSelectedIndex = tuningModePicker.SelectedIndex;

                switch (tuningModeSelectedIndex)
                {
                    case 1:
                        foreach (var p in dataPoints)
                        {
                        // Example with a minimum of 0: 0.05 − 0.1 would give a negative value, so
                        // the point is set to 0. That keeps Convert.ToByte in WriteGraphChange
                        // from getting a negative value.
                        if (p.Y - value >= minimumValue)
                            {
                                p.Y -= value;
                            }
                            else
                            {
                                p.Y = minimumValue;
                            }
                        }
                        break;
                    case 3:
                        foreach (var p in dataPoints)
                        {
                            if (p.X >= adjustmentPoint.X)
                            {
                            if (p.Y - value >= minimumValue)
                                {
                                    p.Y -= value;
                                }
                                else
                                {
                                    p.Y = minimumValue;
                                }
                            }
                        }
                        break;
                    case 2:
                        foreach (var p in dataPoints)
                        {
                            if (p.X <= adjustmentPoint.X)
                            {
                            if (p.Y - value >= minimumValue)
                                {
                                    p.Y -= value;
                                }
                                else
                                {
                                    p.Y = minimumValue;
                                }
                            }
                        }
                        break;
                    case 0:
                        foreach (var p in dataPoints)
                        {
                            if (p.X == adjustmentPoint.X)
                            {
                                if (p.Y - value >= minimumValue)
                                {
                                    p.Y -= value;
                                }
                                else
                                {
                                    p.Y = minimumValue;
                                }
                                break;
                            }
                        }
                        break;
                    case 4:
                        foreach (var p in dataPoints)
                        {
                            if (p.X == adjustmentPoint.X)
                            {
                                foreach (var p2 in dataPoints)
                                {
                                    p2.Y = p.Y;
                                }
                                break;
                            }
                        }
                        break;
                }
                chart.Series[seriesIndex].ItemsSource = dataPoints;
                SetGraphInfoLabel();
                await WriteGraphChange();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Only moves the cursor and updates the label; the device is not written. The cursor is
        /// rebuilt as a new two-point vertical line at the X of the previous data point.
        /// </summary>
        void tuneLeft_Tapped(object sender, EventArgs e)
        {
            try
            {
                var seriesIndex = 0;
                var repeatPoints = new List<ChartDataPoint>();
                var dataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;
                var adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;
                // If the cursor X matches no point, Find returns null, IndexOf gives -1 and the
                // guard below leaves the cursor where it is. The first point (index 0) also cannot
                // move further left.
                var adjustmentPoint = dataPoints.Find(p => p.X == adjustmentPoints[0].X);
                int index = dataPoints.IndexOf(adjustmentPoint);
                if (index >= 1)
                {
                    repeatPoints.Add(new ChartDataPoint(dataPoints[index - 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    repeatPoints.Add(new ChartDataPoint(dataPoints[index - 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));
                    chart.Series[1].ItemsSource = repeatPoints;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        void tuneRight_Tapped(object sender, EventArgs e)
        {
            try
            {
                var seriesIndex = 0;
                var repeatPoints = new List<ChartDataPoint>();
                var dataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;
                var adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;
                var adjustmentPoint = dataPoints.Find(p => p.X == adjustmentPoints[0].X);
                int index = dataPoints.IndexOf(adjustmentPoint);

                // If the cursor matches no point, index is -1, which passes this test, so the
                // cursor jumps to the first data point. At the last point, the cursor stays put.
                if (index < dataPoints.Count - 1)
                {
                    repeatPoints.Add(new ChartDataPoint(dataPoints[index + 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    repeatPoints.Add(new ChartDataPoint(dataPoints[index + 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));
                    chart.Series[1].ItemsSource = repeatPoints;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Flattens the curve: every point takes the height of the point under the cursor, then the
        /// table is written. Nothing changes if the cursor X matches no point.
        /// </summary>
        async void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                var seriesIndex = 0;
                var dataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;
                var adjustmentPoint = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0];
                foreach (var p in dataPoints)
                {
                    if (p.X == adjustmentPoint.X)
                    {
                        foreach (var p2 in dataPoints)
                        {
                            p2.Y = p.Y;
                        }
                        break;
                    }
                }
                chart.Series[seriesIndex].ItemsSource = dataPoints;
                SetGraphInfoLabel();
                await WriteGraphChange();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Toggles between the two icons. The icon currently shown is the only record of whether
        /// tuneUp and tuneDown step by 0.1 or 1.0.
        /// </summary>
        void fuelPumpTargetPressureIncrementButton_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                if (fuelPumpTargetPressureIncrementButtonImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    fuelPumpTargetPressureIncrementButtonImage.Source = ImageSource.FromFile("icon_decimalincrease.png");
                }
                else
                {
                    fuelPumpTargetPressureIncrementButtonImage.Source = ImageSource.FromFile("icon_decimaldecrease.png");
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// No try block here, unlike the other handlers, so an exception from the callback is not
        /// logged by this page.
        /// </summary>
        void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        void tuningModePicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                var vm = (BaseViewModel)BindingContext;
                vm.GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Toggles the tune options size in the view model between 0 and 175. Any other non-zero
        /// value also counts as open and is reset to 0.
        /// </summary>
        void tuneMenu_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                var vm = (BaseViewModel)BindingContext;
                if (vm.GraphTuneOptionsSize == 0)
                {
                    vm.GraphTuneOptionsSize = 175;
                }
                else
                {
                    vm.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
