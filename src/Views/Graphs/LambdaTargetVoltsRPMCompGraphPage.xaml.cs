/*
 * Shows a lambda RPM compensation curve from the connected device's setup table as a chart and
 * lets the user tune it point by point. BindGraph builds the curve, a vertical cursor line and two
 * limit lines from App.SharedConnectedDevice.SetupTableData. The left and right handlers move the
 * cursor between curve points, and the up, down and initialise handlers change Y values according
 * to the picked tuning mode. WriteGraphChange then stores the curve back in the setup table and
 * sends it through the graph write callback. The chart's series hold the shared state: series 0
 * holds the curve and series 1 the cursor, and every handler reads them back from there.
 */
using MyApp.Models;
using MyApp.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Infragistics.XamarinForms.Controls.Charts;

using Microsoft.AppCenter.Crashes;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LambdaTargetVoltsRPMCompGraphPage : ContentPage
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated; it is compared there so UpdateLayout runs only
        /// when the size actually changes.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Callbacks supplied by the constructor's caller; the page only invokes them and leaves
        /// their effect to the owner.
        /// </summary>
        System.Action<String> SetActiveRealTimePageCallback;
        System.Action FlashWriteCallback;
        System.Action<byte[]> GraphWriteCallback;

        public LambdaTargetVoltsRPMCompGraphPage(System.Action flashWriteCallback, System.Action<byte[]> graphWriteCallback, BaseViewModel vm, System.Action<String> setActiveRealTimePageCallback)
        {
            try
            {
                InitializeComponent();
                BindingContext = vm;

                this.SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                this.FlashWriteCallback = flashWriteCallback;
                this.GraphWriteCallback = graphWriteCallback;
                // Width and Height are read before the first layout pass, when Xamarin.Forms
                // reports them as -1, so the first real OnSizeAllocated call always differs and
                // runs UpdateLayout.
                width = this.Width;
                height = this.Height;

                // Restores the tuning mode from the view model; setting it may raise
                // SelectedIndexChanged, which writes the same value back.
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;

                // Fills the chart immediately so the curve is present before the page appears; an
                // exception anywhere above is logged and the remaining steps are skipped.
                this.BindGraph();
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
                // Subscribes only while visible, so any sender of ReloadPage rebuilds the chart
                // from the current setup table; the cursor position survives because BindGraph
                // keeps an existing series 1 source.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // The message may arrive off the UI thread, and the chart must be changed on
                    // the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.BindGraph();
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
                // Reports the charts page as the active real-time page once this one is left, then
                // drops the subscription so a hidden page no longer rebinds.
                this.SetActiveRealTimePageCallback.Invoke("ChartsPage");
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
                // Equal sizes, as on repeated layout passes, skip UpdateLayout.
                if(this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    this.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                // Landscape shows the horizontal grid and stops the rotate hint animation;
                // portrait or square shows the vertical grid and plays it. For example 800 by 400
                // is landscape, 400 by 400 is not.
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

        private void BindGraph()
        {
            try
            {
                var rpmGraphDataList = new List<ChartDataPoint>();

                var index = 0;
                // The X axis spans zero to RPMRange, so the curve and the limit lines share one
                // scale.
                XAxis.MaximumValue = App.SharedConnectedDevice.SetupTableData.RPMRange;
                foreach (var value in App.SharedConnectedDevice.SetupTableData.LambdaRPMCompensationChartData)
                {
                    // Point i gets X = RPMRange / 24 * i and Y = stored byte minus 100. With
                    // RPMRange 12000 and 24 values, X steps by 500 from 0 to 11500, and a stored
                    // 105 plots as 5. WriteGraphChange adds the 100 back.
                    rpmGraphDataList.Add(new ChartDataPoint(
                        (Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.RPMRange) / 24) * Convert.ToDouble(index),
                        Convert.ToDouble(value - 100))
                    );
                    index++;
                }

                ((ScatterLineSeries)this.chart.Series[0]).ItemsSource = rpmGraphDataList;

                // The cursor is created at X 0 only when none exists yet, so a reload keeps the
                // chosen point; its two points span the full Y axis to draw a vertical line.
                if (((ScatterLineSeries)this.chart.Series[1]).ItemsSource == null)
                {
                    var adjustmentPoints = new List<ChartDataPoint>
                    {
                        new ChartDataPoint(0, ((NumericYAxis)this.chart.Axes[1]).MinimumValue),
                        new ChartDataPoint(0, ((NumericYAxis)this.chart.Axes[1]).MaximumValue)
                    };

                    ((ScatterLineSeries)this.chart.Series[1]).ItemsSource = adjustmentPoints;
                }

                // Must run after series 0 and the cursor are set, since the label reads both.
                this.SetGraphInfoLabel();

                // Each limit is a vertical segment at the limit's RPM, from the axis minimum up to
                // Y -20, drawn in series 3 and series 4.
                var lowRpmLimitPoints = new List<ChartDataPoint>
                {
                    new ChartDataPoint(App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit, ((NumericYAxis)this.chart.Axes[1]).MinimumValue),
                    new ChartDataPoint(App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit, -20)
                };

                ((ScatterLineSeries)this.chart.Series[3]).ItemsSource = lowRpmLimitPoints;

                var highRpmLimitPoints = new List<ChartDataPoint>
                {
                    new ChartDataPoint(App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit, ((NumericYAxis)this.chart.Axes[1]).MinimumValue),
                    new ChartDataPoint(App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit, -20)
                };

                ((ScatterLineSeries)this.chart.Series[4]).ItemsSource = highRpmLimitPoints;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async Task WriteGraphChange()
        {
            try
            {
                // The new array is placed in the setup table first and filled afterwards; both
                // hold the same reference, so the table ends up with the edited values.
                var voltsRPMCompGraphData = new byte[24];
                App.SharedConnectedDevice.SetupTableData.LambdaRPMCompensationChartData = voltsRPMCompGraphData;

                var index = 0;
                // Each curve Y goes back to a byte by adding 100, the inverse of BindGraph: Y 5
                // becomes 105. Convert.ToByte rounds a fractional Y and throws for results outside
                // 0 to 255, and a curve longer than 24 points throws on the index; either way the
                // catch logs it and nothing is sent.
                foreach (var point in (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[0]).ItemsSource)
                {
                    voltsRPMCompGraphData[index] = Convert.ToByte(point.Y + 100);
                    index++;
                }

                // The command is one leading byte followed by the 24 curve bytes, 25 bytes in all.
                var cmd = new byte[25];
                cmd[0] = Convert.ToByte(205);
                index = 1;
                foreach (var item in voltsRPMCompGraphData)
                {
                    cmd[index] = item;
                    index++;
                }
                if (cmd.Length > 1)
                {
                    // Transport is left to the callback; this method only builds the command.
                    this.GraphWriteCallback.Invoke(cmd);
                }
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
                var voltsRPMGraphDataList = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[0]).ItemsSource;
                var adjustmentPoints = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[1]).ItemsSource;

                // Picks the first curve point at or to the right of the cursor's X; with the
                // cursor on a grid point that is the point itself. If none qualifies, First throws
                // and the label keeps its old text.
                var point = voltsRPMGraphDataList.First(x => x.X >= adjustmentPoints[0].X);

                // Shows X and Y rounded to two decimals, for example "RPM: 11500; Volts: 4.5".
                infoLabel.Text = "RPM: " + Math.Round(point.X, 2).ToString() + "; Volts: " + Math.Round(point.Y, 2).ToString();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Raises Y by 1 on the points the tuning mode selects, capping at the Y axis maximum, then
        /// refreshes the label and writes the whole curve. Mode 0 touches only the point under the
        /// cursor, 1 every point, 2 those at or left of the cursor, 3 those at or right of it, and
        /// 4 copies the cursor point's Y to all points.
        /// </summary>
        private async void tuneUp_Tapped(object sender, EventArgs e)
        {
            try
            {
                var voltsRPMGraphDataList = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[0]).ItemsSource;
                var adjustmentPoint = ((List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[1]).ItemsSource)[0].X;
                double maximumAFR = ((NumericYAxis)this.chart.Axes[1]).MaximumValue;
                var increment = 1;

                // A picker index outside 0 to 4 matches no case, so the curve is unchanged but is
                // still written out.
                switch (tuningModePicker.SelectedIndex)
                {
                    case 0:
                        foreach(var point in voltsRPMGraphDataList)
                        {
                            if (point.X == adjustmentPoint)
                            {
                                // Clamps rather than skipping: with a maximum of 20, Y 19.5
                                // becomes 20 instead of staying at 19.5.
                                if (point.Y + increment <= maximumAFR)
                                {
                                    point.Y = point.Y + increment;
                                }
                                else
                                {
                                    point.Y = maximumAFR;
                                }
                                // Cursor X values are taken from curve points, so one match is
                                // enough and the search stops.
                                break;
                            }
                        }
                        break;
                    case 1:
                        foreach (var point in voltsRPMGraphDataList)
                        {
                            if (point.Y + increment <= maximumAFR)
                            {
                                point.Y = point.Y + increment;
                            }
                            else
                            {
                                point.Y = maximumAFR;
                            }
                        }
                        break;
                    case 2:
                        foreach (var point in voltsRPMGraphDataList)
                        {
                            if (point.X <= adjustmentPoint)
                            {
                                if (point.Y + increment <= maximumAFR)
                                {
                                    point.Y = point.Y + increment;
                                }
                                else
                                {
                                    point.Y = maximumAFR;
                                }
                            }
                        }
                        break;
                    case 3:
                        foreach (var point in voltsRPMGraphDataList)
                        {
                            if (point.X >= adjustmentPoint)
                            {
                                if (point.Y + increment <= maximumAFR)
                                {
                                    point.Y = point.Y + increment;
                                }
                                else
                                {
                                    point.Y = maximumAFR;
                                }
                            }
                        }
                        break;
                    case 4:
                        foreach (var pointSetTo in voltsRPMGraphDataList)
                        {
                            if (pointSetTo.X == adjustmentPoint)
                            {
                                // Mode 4 ignores direction: up and down both flatten the curve to
                                // the cursor point's value.
                                foreach (var point in voltsRPMGraphDataList)
                                {
                                    point.Y = pointSetTo.Y;
                                }
                                break;
                            }
                        }
                        break;
                }

                ((ScatterLineSeries)this.chart.Series[0]).ItemsSource = voltsRPMGraphDataList;

                this.SetGraphInfoLabel();
                // The full curve is sent after every tap, not only the changed points.
                await this.WriteGraphChange();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Mirror of tuneUp_Tapped, lowering by 1 and flooring at the Y axis minimum; with a
        /// minimum of -20, Y -19.4 becomes -20.
        /// </summary>
        private async void tuneDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                var voltsRPMGraphDataList = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[0]).ItemsSource;
                var adjustmentPoint = ((List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[1]).ItemsSource)[0].X;
                double minimumAFR = ((NumericYAxis)this.chart.Axes[1]).MinimumValue;
                var increment = 1;

                switch (tuningModePicker.SelectedIndex)
                {
                    case 0:
                        foreach (var point in voltsRPMGraphDataList)
                        {
                            if (point.X == adjustmentPoint)
                            {
                                // Same clamp as going up, toward the minimum instead.
                                if (point.Y - increment >= minimumAFR)
                                {
                                    point.Y = point.Y - increment;
                                }
                                else
                                {
                                    point.Y = minimumAFR;
                                }
                                break;
                            }
                        }
                        break;
                    case 1:
                        foreach (var point in voltsRPMGraphDataList)
                        {
                            if (point.Y - increment >= minimumAFR)
                            {
                                point.Y = point.Y - increment;
                            }
                            else
                            {
                                point.Y = minimumAFR;
                            }
                        }
                        break;
                    case 2:
                        foreach (var point in voltsRPMGraphDataList)
                        {
                            if (point.X <= adjustmentPoint)
                            {
                                if (point.Y - increment >= minimumAFR)
                                {
                                    point.Y = point.Y - increment;
                                }
                                else
                                {
                                    point.Y = minimumAFR;
                                }
                            }
                        }
                        break;
                    case 3:
                        foreach (var point in voltsRPMGraphDataList)
                        {
                            if (point.X >= adjustmentPoint)
                            {
                                if (point.Y - increment >= minimumAFR)
                                {
                                    point.Y = point.Y - increment;
                                }
                                else
                                {
                                    point.Y = minimumAFR;
                                }
                            }
                        }
                        break;
                    case 4:
                        // Identical to mode 4 in tuneUp_Tapped.
                        foreach (var pointSetTo in voltsRPMGraphDataList)
                        {
                            if (pointSetTo.X == adjustmentPoint)
                            {
                                foreach (var point in voltsRPMGraphDataList)
                                {
                                    point.Y = pointSetTo.Y;
                                }
                                break;
                            }
                        }
                        break;
                }

                ((ScatterLineSeries)this.chart.Series[0]).ItemsSource = voltsRPMGraphDataList;

                this.SetGraphInfoLabel();
                // As in tuneUp_Tapped, the whole curve is written after the label refresh.
                await this.WriteGraphChange();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneLeft_Tapped(object sender, EventArgs e)
        {
            try
            {
                var index = 0;
                var newAdjustmentPoints = new List<ChartDataPoint>();
                var voltsRPMGraphDataList = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[index]).ItemsSource;
                var adjustmentPoints = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[1]).ItemsSource;

                // Finds the cursor's point by exact X match. Moves copy X from curve points, so
                // they stay equal. If nothing matches, Find gives null and IndexOf gives -1, which
                // fails the check below, so the cursor stays put.
                var pointSet = voltsRPMGraphDataList.Find(p => p.X == adjustmentPoints[0].X);
                var pointSetIndex = voltsRPMGraphDataList.IndexOf(pointSet);
                // At index 0 there is no point to the left, so the tap does nothing.
                if (pointSetIndex > 0)
                {
                    // A new two-point list is assigned, giving the chart a new source for the
                    // vertical line at the neighbour's X, full Y axis height.
                    newAdjustmentPoints.Add(new ChartDataPoint(voltsRPMGraphDataList[pointSetIndex - 1].X, ((NumericYAxis)this.chart.Axes[1]).MinimumValue));
                    newAdjustmentPoints.Add(new ChartDataPoint(voltsRPMGraphDataList[pointSetIndex - 1].X, ((NumericYAxis)this.chart.Axes[1]).MaximumValue));
                    ((ScatterLineSeries)this.chart.Series[1]).ItemsSource = newAdjustmentPoints;
                    this.SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneRight_Tapped(object sender, EventArgs e)
        {
            try
            {
                var index = 0;
                var newAdjustmentPoints = new List<ChartDataPoint>();
                var voltsRPMGraphDataList = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[index]).ItemsSource;
                var adjustmentPoints = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[1]).ItemsSource;

                var pointSet = voltsRPMGraphDataList.Find(p => p.X == adjustmentPoints[0].X);
                var pointSetIndex = voltsRPMGraphDataList.IndexOf(pointSet);
                // At the last index the cursor stays. When the cursor X matches no point, IndexOf
                // gives -1, the check passes and the cursor moves to index 0.
                if (pointSetIndex < voltsRPMGraphDataList.Count - 1)
                {
                    newAdjustmentPoints.Add(new ChartDataPoint(voltsRPMGraphDataList[pointSetIndex + 1].X, ((NumericYAxis)this.chart.Axes[1]).MinimumValue));
                    newAdjustmentPoints.Add(new ChartDataPoint(voltsRPMGraphDataList[pointSetIndex + 1].X, ((NumericYAxis)this.chart.Axes[1]).MaximumValue));
                    ((ScatterLineSeries)this.chart.Series[1]).ItemsSource = newAdjustmentPoints;
                    this.SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Copies the cursor point's Y to every point, as tuning mode 4 does, whatever the picker
        /// says, then writes the curve. If no point matches the cursor X, nothing changes but the
        /// curve is still written.
        /// </summary>
        private async void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                var voltsRPMGraphDataList = (List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[0]).ItemsSource;
                var adjustmentPoint = ((List<ChartDataPoint>)((ScatterLineSeries)this.chart.Series[1]).ItemsSource)[0].X;

                foreach (var point in voltsRPMGraphDataList)
                {
                    if (point.X == adjustmentPoint)
                    {
                        foreach (var point2 in voltsRPMGraphDataList)
                        {
                            point2.Y = point.Y;
                        }
                        break;
                    }
                }

                ((ScatterLineSeries)this.chart.Series[0]).ItemsSource = voltsRPMGraphDataList;

                this.SetGraphInfoLabel();
                await this.WriteGraphChange();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Unlike the other handlers, an exception thrown by the callback is not caught here.
            this.FlashWriteCallback.Invoke();
        }

        /// <summary>
        /// Stores the chosen mode in the view model so the constructor can restore it the next time
        /// the page is built.
        /// </summary>
        private void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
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

        private void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                var vm = (BaseViewModel)BindingContext;
                // Toggles the tune options size between zero and a fixed value; any nonzero size
                // counts as open and is reset to 0.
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
