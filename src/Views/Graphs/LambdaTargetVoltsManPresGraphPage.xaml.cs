/*
 * Shows a 24-point compensation curve from the connected device's setup table as an editable
 * chart, and sends each edit back to the device. BindGraph turns the bytes of
 * LambdaManifoldPressureChartData into chart points. The tune handlers then change those same
 * point objects in place, refresh the label and call WriteGraphChange, which turns the points back
 * into bytes and passes a 25-byte packet to GraphWriteCallback. The X of the first point of
 * adjustmentOverLay is state that all the handlers share: it marks the cursor, the chart point
 * they act on. The page rebinds on "ReloadPage" messages while it is shown, and switches between a
 * landscape grid and a portrait grid as its size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LambdaTargetVoltsManPresGraphPage : ContentPage
    {
        /// <summary>
        /// The last size this page has laid out for. OnSizeAllocated compares against it so
        /// UpdateLayout only runs when the size really changes.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Called with "ChartsPage" when this page disappears.
        /// </summary>
        Action<string> SetActiveRealTimePageCallback;

        /// <summary>
        /// Runs when the flash-write button is tapped. GraphWriteCallback receives each 25-byte
        /// packet built by WriteGraphChange.
        /// </summary>
        Action FlashWriteCallback;
        Action<byte[]> GraphWriteCallback;

        public LambdaTargetVoltsManPresGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            try
            {
                InitializeComponent();
                // BindingContext must be set before the picker index below, because setting
                // SelectedIndex can raise tuningModePicker_SelectedIndexChanged, which casts
                // BindingContext to BaseViewModel.
                BindingContext = vm;
                SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                FlashWriteCallback = flashWriteCallback;
                GraphWriteCallback = graphWriteCallback;
                width = Width;
                height = Height;
                // Restores the tuning mode last chosen on this view model, so the picker keeps its
                // choice across new instances of the page.
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;
                BindGraph();
            }
            catch (Exception ex)
            {
                // Any failure during setup is reported and swallowed, so the page can still open
                // with part of its setup missing.
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Subscribed on each appearance and removed in OnDisappearing, so reloads only
                // rebuild the graph while this page is on screen. The rebind is moved to the main
                // thread because it changes chart controls, and the message may be sent from
                // another thread.
                MessagingCenter.Subscribe<Object, Object>(this, "ReloadPage", (sender, args) =>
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

        protected override void OnDisappearing()
        {
            try
            {
                // Reports "ChartsPage" to the owner before the subscription is removed.
                SetActiveRealTimePageCallback.Invoke("ChartsPage");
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
                // OnSizeAllocated can fire repeatedly with the same size; the comparison keeps the
                // visibility toggles from being redone each time.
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
        void UpdateLayout()
        {
            try
            {
                // Wider than tall counts as landscape; a square size falls to the portrait branch.
                // The rotate image animates only while the portrait grid is visible.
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
                    rotateDeviceImage.IsAnimationPlaying = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void BindGraph()
        {
            try
            {
                // X positions are derived from the index i; each Y is the stored byte minus 100.
                // So byte 100 gives 0%, byte 0 gives -100% and byte 255 gives 155%.
                List<ChartDataPoint> chartData = new List<ChartDataPoint>();
                int i = 0;
                // Tuning mode 3 plots against TPS from 0 to 100; any other mode plots against
                // pressure scaled from MapScale.
                if (App.SharedConnectedDevice.SetupTableData.FuelTuningMode == 3)
                {
                    XAxis.MaximumValue = 100;
                    XAxis.Interval = 5;
                    XAxis.Title = "TPS (%)";
                    infoLabel.Text = "TPS: 0 %; Compensation: 0%";
                    title.Text = "Lambda Target Volts Graph - TPS Compensation %";
                    realTimeOverLay.Brush = new Infragistics.XamarinForms.SolidColorBrush(Color.Teal);
                    foreach (byte data in App.SharedConnectedDevice.SetupTableData.LambdaManifoldPressureChartData)
                    {
                        // With a 24-byte array the step is 100/24 ≈ 4.167. The points run from X =
                        // 0 up to 23 × 4.167 ≈ 95.83, so no point sits at the axis maximum of 100.
                        chartData.Add(new ChartDataPoint(Convert.ToDouble(Convert.ToDouble(100) / 24) * Convert.ToDouble(i), Convert.ToDouble(data) - 100));
                        i++;
                    }
                }
                else
                {
                    realTimeOverLay.Brush = new Infragistics.XamarinForms.SolidColorBrush(Color.Olive);
                    // A MapScale of 25 gives an axis maximum of 2.5 bar.
                    XAxis.MaximumValue = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MapScale) / 10;
                    XAxis.Interval = 0.1;
                    XAxis.Title = "Pressure (Bar)";
                    title.Text = "Lambda Target Volts Graph - Manifold Pressure Compensation (Bar)";
                    infoLabel.Text = "Pressure: 0 Bar; Compensation: 0%";
                    foreach (byte data in App.SharedConnectedDevice.SetupTableData.LambdaManifoldPressureChartData)
                    {
                        // With MapScale 25 the step is 2.5/24 ≈ 0.104 bar, so the last of 24
                        // points sits at about 2.396 bar.
                        chartData.Add(new ChartDataPoint(Convert.ToDouble(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MapScale) / 10 / 24) * Convert.ToDouble(i), Convert.ToDouble(data) - 100));
                        i++;
                    }
                }
                // One point is made per stored byte; WriteGraphChange writes them back into a
                // fixed 24-byte array.
                dataSeries.ItemsSource = chartData;

                // The cursor is created only once, at X = 0, spanning the whole Y axis. Later
                // rebinds keep its position.
                if (adjustmentOverLay.ItemsSource == null)
                {
                    List<ChartDataPoint> chartDataOverLay = new List<ChartDataPoint> {
                            new ChartDataPoint(0, YAxis.MinimumValue),
                            new ChartDataPoint(0, YAxis.MaximumValue) };
                    adjustmentOverLay.ItemsSource = chartDataOverLay;
                }
                // Must follow the assignment of both ItemsSources, because the label reads the
                // point under the cursor from them.
                SetGraphInfoLabel();

                // Places a vertical marker at LambdaHighLoadLimit on the current X scale, drawn
                // from Y = 20 down to -50.
                double highLimit = 0;
                if (App.SharedConnectedDevice.SetupTableData.FuelTuningMode == 3)
                {
                    // In TPS mode a limit of 255 gives 255 / 2.55 = 100, the right edge of the TPS
                    // axis.
                    highLimit = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit) / 2.55;
                }
                else
                {
                    // In pressure mode a limit of 50 gives 50 / 100 × 2 = 1.0 bar.
                    highLimit = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit) / 100 * 2;
                }
                List<ChartDataPoint> chartDataOverLay2 = new List<ChartDataPoint> {
                            new ChartDataPoint(highLimit, 20),
                            new ChartDataPoint(highLimit, -50) };
                highVacuumOverLay.ItemsSource = chartDataOverLay2;

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Contains no await, so it runs to completion before returning its task. The shared setup
        /// table is replaced with the edited values before the packet is built, so the in-memory
        /// copy and the sent data stay the same.
        /// </summary>
        public async Task WriteGraphChange()
        {
            {
                try
                {
                    //Populate Data Array
                    App.SharedConnectedDevice.SetupTableData.LambdaManifoldPressureChartData = new byte[24];
                    // Y + 100 reverses the offset applied in BindGraph, so Y = -100 becomes 0 and
                    // Y = 155 becomes 255. Convert.ToByte throws outside 0 to 255, and more than
                    // 24 points overrun the array. Either failure lands in the catch below after
                    // the array has been replaced, and no packet is sent.
                    int i = 0;

                    foreach (ChartDataPoint poi in (List<ChartDataPoint>)dataSeries.ItemsSource)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaManifoldPressureChartData[i] = Convert.ToByte(poi.Y + 100);
                        i++;
                    }

                    // The packet is the fixed first byte 206 followed by the 24 curve bytes, in
                    // chart order.
                    byte[] graphData = new byte[25];
                    graphData[0] = Convert.ToByte(206);
                    i = 1;

                    foreach (byte d in App.SharedConnectedDevice.SetupTableData.LambdaManifoldPressureChartData)
                    {
                        graphData[i] = d;
                        i++;
                    }

                    if (graphData.Length > 1)
                    {
                        GraphWriteCallback(graphData);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }
        /// <summary>
        /// Finds the first point whose X is at or past the cursor. The cursor X is always copied
        /// from a chart point, so this is normally the point under it. If no point qualifies, First
        /// throws and the catch leaves the label as it was.
        /// </summary>
        public void SetGraphInfoLabel()
        {
            try
            {
                //Update Label
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)dataSeries.ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)adjustmentOverLay.ItemsSource;
                ChartDataPoint GraphPoints = chartData.First(x => x.X >= adjustmentPoints[0].X);
                if (App.SharedConnectedDevice.SetupTableData.FuelTuningMode == 3)
                {
                    // X is rounded to two places and Y to a whole number, so a cursor at 4.1667
                    // with Y 12 shows "TPS: 4.17 %; Compensation: 12%".
                    infoLabel.Text = "TPS: " + Math.Round(GraphPoints.X, 2) + " %; Compensation: " + Math.Round(GraphPoints.Y) + "%";
                }
                else
                {
                    infoLabel.Text = "Pressure: " + Math.Round(GraphPoints.X, 2) + " Bar; Compensation: " + Math.Round(GraphPoints.Y) + "%";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Raises points by 1, clamped to YAxis.MaximumValue, choosing which points by the picker
        /// index. Index 0 changes only the point at the cursor, 1 changes all points, 2 changes the
        /// points at or left of the cursor, 3 changes those at or right of it, and 4 copies the
        /// cursor point's value to every point. The points are changed in place, then the label is
        /// refreshed and the curve is written to the device.
        /// </summary>
        async void tuneUp_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                //Get Point getting altered
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)dataSeries.ItemsSource;
                //Get Points to adjust
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)adjustmentOverLay.ItemsSource;
                // Exact double equality against this value works in cases 0 and 4 because the
                // cursor X is copied from a chart point, not recomputed.
                double gridCenter = (adjustmentPoints[0].X);
                double maxValue = YAxis.MaximumValue;
                double intervals = 1;
                int tuneMode = tuningModePicker.SelectedIndex;
                switch (tuneMode)
                {
                    //Full Tune
                    case 1:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            // Clamping example with a maximum of 155: Y = 154 becomes 155, and Y =
                            // 155 stays 155.
                            if (chartPoints.Y + intervals <= maxValue)
                            {
                                chartPoints.Y += intervals;
                            }
                            else
                            {
                                chartPoints.Y = maxValue;
                            }
                        }
                        break;
                    //Right
                    case 3:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            if (chartPoints.X >= gridCenter)
                            {
                                if (chartPoints.Y + intervals <= maxValue)
                                {
                                    chartPoints.Y += intervals;
                                }
                                else
                                {
                                    chartPoints.Y = maxValue;
                                }
                            }
                        }
                        break;
                    //Left
                    case 2:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            if (chartPoints.X <= gridCenter)
                            {
                                if (chartPoints.Y + intervals <= maxValue)
                                {
                                    chartPoints.Y += intervals;
                                }
                                else
                                {
                                    chartPoints.Y = maxValue;
                                }
                            }
                        }
                        break;
                    //Easy Tunes Off
                    case 0:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            if (chartPoints.X == gridCenter)
                            {
                                if (chartPoints.Y + intervals <= maxValue)
                                {
                                    chartPoints.Y += intervals;
                                }
                                else
                                {
                                    chartPoints.Y = maxValue;
                                }
                                // Only the first point matching the cursor X is changed.
                                break;
                            }
                        }
                        break;
                    // Does not raise anything; every point takes the cursor point's current value,
                    // the same as initialiseGraph_Tapped.
                    case 4:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            if (chartPoints.X == gridCenter)
                            {
                                foreach (ChartDataPoint chartPoint in chartData)
                                {
                                    chartPoint.Y = chartPoints.Y;
                                }
                                break;
                            }

                        }
                        break;
                }
                // The same list is assigned back after its points were changed in place.
                dataSeries.ItemsSource = chartData;
                SetGraphInfoLabel();
                // Every tap sends the whole curve, not just the points that changed.
                await WriteGraphChange();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Mirrors tuneUp_Tapped with the same picker indexes, lowering by 1 and clamping at
        /// YAxis.MinimumValue.
        /// </summary>
        async void tuneDown_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                //Get Point getting altered
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)dataSeries.ItemsSource;
                //Get Points to adjust
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)adjustmentOverLay.ItemsSource;
                double gridCenter = (adjustmentPoints[0].X);
                double minValue = YAxis.MinimumValue;
                double intervals = 1;
                int tuneMode = tuningModePicker.SelectedIndex;
                switch (tuneMode)
                {
                    case 1:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            // With a minimum of -100, Y = -99.5 goes to -100 rather than -100.5.
                            if (chartPoints.Y - intervals >= minValue)
                            {
                                chartPoints.Y -= intervals;
                            }
                            else
                            {
                                chartPoints.Y = minValue;
                            }
                        }
                        break;
                    //Right
                    case 3:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            if (chartPoints.X >= gridCenter)
                            {
                                if (chartPoints.Y - intervals >= minValue)
                                {
                                    chartPoints.Y -= intervals;
                                }
                                else
                                {
                                    chartPoints.Y = minValue;
                                }
                            }
                        }
                        break;
                    //Left
                    case 2:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            if (chartPoints.X <= gridCenter)
                            {
                                if (chartPoints.Y - intervals >= minValue)
                                {
                                    chartPoints.Y -= intervals;
                                }
                                else
                                {
                                    chartPoints.Y = minValue;
                                }
                            }
                        }
                        break;
                    //Easy Tunes Off
                    case 0:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            if (chartPoints.X == gridCenter)
                            {
                                if (chartPoints.Y - intervals >= minValue)
                                {
                                    chartPoints.Y -= intervals;
                                }
                                else
                                {
                                    chartPoints.Y = minValue;
                                }
                                break;
                            }
                        }
                        break;
                    // Flattens the curve to the cursor point's value without lowering it.
                    case 4:
                        foreach (ChartDataPoint chartPoints in chartData)
                        {
                            if (chartPoints.X == gridCenter)
                            {
                                foreach (ChartDataPoint chartPoint in chartData)
                                {
                                    chartPoint.Y = chartPoints.Y;
                                }
                                break;
                            }

                        }
                        break;
                }
                dataSeries.ItemsSource = chartData;
                SetGraphInfoLabel();
                await WriteGraphChange();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Moves the cursor one chart point to the left by giving the overlay a new two-point list
        /// at the previous point's X. The X values are taken from the chart, which keeps the exact
        /// matches in the other handlers working.
        /// </summary>
        void tuneLeft_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Move Overlay to Left
                List<ChartDataPoint> adjustmentPoints = new List<ChartDataPoint>();
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)dataSeries.ItemsSource;
                List<ChartDataPoint> overlayPoints = (List<ChartDataPoint>)adjustmentOverLay.ItemsSource;
                // If no point matches the cursor X, Find returns null and IndexOf gives -1. The
                // check below then fails, so the cursor does not move.
                ChartDataPoint foundValue = chartData.Find(p => p.X == overlayPoints[0].X);
                int foundValueIndex = chartData.IndexOf(foundValue);
                // Index 0 is the leftmost point, so the cursor stops there.
                if (foundValueIndex > 0)
                {
                    adjustmentPoints.Add(new ChartDataPoint(chartData[foundValueIndex - 1].X, YAxis.MinimumValue));
                    adjustmentPoints.Add(new ChartDataPoint(chartData[foundValueIndex - 1].X, YAxis.MaximumValue));
                    adjustmentOverLay.ItemsSource = adjustmentPoints;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// The rightward counterpart of tuneLeft_Tapped. It stops at the last point.
        /// </summary>
        void tuneRight_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Move Overlay to Right
                List<ChartDataPoint> adjustmentPoints = new List<ChartDataPoint>();
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)dataSeries.ItemsSource;
                List<ChartDataPoint> overlayPoints = (List<ChartDataPoint>)adjustmentOverLay.ItemsSource;
                ChartDataPoint foundValue = chartData.Find(p => p.X == overlayPoints[0].X);
                int foundValueIndex = chartData.IndexOf(foundValue);
                // An unmatched cursor gives index -1, which passes this check, so the cursor jumps
                // to the first point.
                if (foundValueIndex < chartData.Count - 1)
                {
                    adjustmentPoints.Add(new ChartDataPoint(chartData[foundValueIndex + 1].X, YAxis.MinimumValue));
                    adjustmentPoints.Add(new ChartDataPoint(chartData[foundValueIndex + 1].X, YAxis.MaximumValue));
                    adjustmentOverLay.ItemsSource = adjustmentPoints;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        // Initialise Graph
        async void initialiseGraph_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Sets every point to the value at the cursor, which makes the curve flat. It then
                // refreshes the label and sends the curve.
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)dataSeries.ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)adjustmentOverLay.ItemsSource;
                double initialiseValue = adjustmentPoints[0].X;
                foreach (ChartDataPoint chartPoints in chartData)
                {
                    if (chartPoints.X == initialiseValue)
                    {
                        foreach (ChartDataPoint chartPoint in chartData)
                        {
                            chartPoint.Y = chartPoints.Y;
                        }
                        break;
                    }
                }
                dataSeries.ItemsSource = chartData;
                SetGraphInfoLabel();
                await WriteGraphChange();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(System.Object sender, System.EventArgs e)
        {
            // No exception handling here; any error raised by the callback passes to the caller of
            // this event handler.
            FlashWriteCallback();
        }

        /// <summary>
        /// Stores the chosen index on the view model, which the constructor reads to restore the
        /// picker.
        /// </summary>
        private void tuningModePicker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                ((BaseViewModel)BindingContext).GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Toggles the options panel height between 0 and 175. Any value other than 0 collapses it
        /// to 0.
        /// </summary>
        private void tuneMenu_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)BindingContext;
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
                Crashes.TrackError(ex);
            }
        }
    }
}
