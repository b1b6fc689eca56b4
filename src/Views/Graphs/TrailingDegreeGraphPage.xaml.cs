/*
 * Shows the connected device's trailing-degree table as an editable scatter-line chart and sends
 * each edit back to the device. BindGraph turns every table byte into a point in series 0 and
 * draws a vertical cursor line in series 1. The cursor is moved between points by
 * tuneLeft/tuneRight, and the tuneUp/tuneDown handlers change point Y values relative to the
 * cursor. Every value edit ends with WriteGraphChange, which copies the Y values back into
 * SetupTableData and passes a 31-byte frame to the write callback. While the page is visible, a
 * "ReloadPage" message rebuilds the chart, and orientation decides which of two grids is shown.
 */
using System;
using System.Collections.Generic;
using MyApp.Models;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp.Helpers;
using MyApp.ViewModels;
using Infragistics.XamarinForms.Controls.Charts;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailingDegreeGraphPage : ContentPage
    {
        /// <summary>
        /// Last allocated page size. OnSizeAllocated compares against it so UpdateLayout runs only
        /// when the size really changes, not on every layout pass.
        /// </summary>
        double width, height;
        /// <summary>
        /// Host callbacks stored from the constructor. The page never writes to the device itself;
        /// it only builds data and hands it to these.
        /// </summary>
        private Action<string> SetActiveRealTimePageCallback;
        private Action FlashWriteCallback;
        private Action<byte[]> GraphWriteCallback;
        /// <summary>
        /// Order matters here: InitializeComponent must create the named controls before the picker
        /// and chart are touched. BindGraph also needs App.SharedConnectedDevice.SetupTableData to
        /// be present. Any failure is reported to App Center and leaves the page partly set up
        /// rather than throwing.
        /// </summary>
        public TrailingDegreeGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            try
            {
                this.InitializeComponent();
                this.BindingContext = vm;

                SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                FlashWriteCallback = flashWriteCallback;
                GraphWriteCallback = graphWriteCallback;

                width = Width;
                height = Height;

                // Restores the tuning mode the user last chose, which
                // tuningModePicker_SelectedIndexChanged stores in the view model.
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;
                BindGraph();
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Pairs with the subscription in OnAppearing, so a hidden page no longer rebuilds its
        /// chart when "ReloadPage" is sent. It also tells the host that the charts page is active
        /// again.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                SetActiveRealTimePageCallback.Invoke("ChartsPage");
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Subscribes again on each appearance; the unsubscribe in OnDisappearing keeps
                // this to one live handler. The rebind is marshalled to the main thread because
                // the sender's thread is unknown and BindGraph touches chart controls.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BindGraph();
                    });
                });
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // Example: rotating from 400x800 to 800x400 changes both values, so the cache is
                // updated and the grids are swapped. A repeat call with the same size does
                // nothing.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        void UpdateLayout()
        {
            try
            {
                // A width strictly greater than the height counts as landscape and shows the
                // horizontal grid. A portrait or exactly square size shows the vertical grid and
                // plays the rotate-device animation.
                if (width > height)
                {
                    //horizontal
                    horizontalGridView.IsVisible = true;
                    verticalGridView.IsVisible = false;
                    rotateDeviceImage.IsAnimationPlaying = false;
                }
                else
                {
                    //vertical
                    horizontalGridView.IsVisible = false;
                    verticalGridView.IsVisible = true;
                    rotateDeviceImage.IsAnimationPlaying = true;
                }
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        #region Graph Functions

        /// <summary>
        /// Rebuilds series 0 from the device table and sets the X axis end to RPMRange. An existing
        /// cursor is kept, so a reload does not lose the user's selected point.
        /// </summary>
        void BindGraph()
        {
            try
            {
                ((NumericXAxis)chart.Axes[0]).MaximumValue = App.SharedConnectedDevice.SetupTableData.RPMRange;

                List<ChartDataPoint> dataPoints = new List<ChartDataPoint>();
                int i = 0;
                foreach (byte b in App.SharedConnectedDevice.SetupTableData.TrailingDegreesChartData)
                {
                    // Points are spaced RPMRange/30 apart by index, with conversion to double
                    // before dividing so the step keeps its fraction. Example: RPMRange 15000
                    // gives a step of 500, so byte 3 is plotted at X 1500 and a 30-byte table ends
                    // at 14500.
                    dataPoints.Add(new ChartDataPoint(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.RPMRange) / 30 * Convert.ToDouble(i), Convert.ToDouble(b)));
                    i++;
                }
                ((ScatterLineSeries)chart.Series[0]).ItemsSource = dataPoints;
                // The cursor is created only once, as a two-point vertical line at X 0 spanning
                // the Y axis range. X 0 matches the first data point exactly, so the X equality
                // tests in the tune handlers find it.
                if (((ScatterLineSeries)chart.Series[1]).ItemsSource == null)
                {
                    List<ChartDataPoint> adjustmentPoints = new List<ChartDataPoint>() { new ChartDataPoint(0, ((NumericYAxis)chart.Axes[1]).MinimumValue), new ChartDataPoint(0, ((NumericYAxis)chart.Axes[1]).MaximumValue) };
                    ((ScatterLineSeries)chart.Series[1]).ItemsSource = adjustmentPoints;
                }

                SetGraphInfoLabel();
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Overwrites the table with a fresh 30-byte array and fills it from the Y values of series
        /// 0 in list order. More than 30 points throws and is caught. Convert.ToByte rounds to the
        /// nearest whole number and throws for values outside 0–255, so the Y axis range must stay
        /// within a byte.
        /// </summary>
        async public Task WriteGraphChange()
        {
            try
            {
                App.SharedConnectedDevice.SetupTableData.TrailingDegreesChartData = new byte[30];

                int i = 0;
                foreach (ChartDataPoint p in (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[0]).ItemsSource)
                {
                    App.SharedConnectedDevice.SetupTableData.TrailingDegreesChartData[i] = Convert.ToByte(p.Y);
                    i++;
                }

                // Frame layout: one fixed leading byte, then the 30 table bytes at indices 1–30.
                byte[] data = new byte[31];
                data[0] = Convert.ToByte(217);
                i = 1;
                foreach (byte b in App.SharedConnectedDevice.SetupTableData.TrailingDegreesChartData)
                {
                    data[i] = b;
                    i++;
                }

                if (data.Length > 1)
                {
                    GraphWriteCallback.Invoke(data);
                }
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Shows the first data point at or to the right of the cursor's X. Example: with the
        /// cursor at 1500 and that point's Y at 12.4, the label reads "RPM: 1500; Trailing Degrees:
        /// 12°". If no point qualifies, First throws, and the exception is reported instead of
        /// updating the label.
        /// </summary>
        public void SetGraphInfoLabel()
        {
            try
            {
                List<ChartDataPoint> dataPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[0]).ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[1]).ItemsSource;
                ChartDataPoint point = dataPoints.First(x => x.X >= adjustmentPoints[0].X);
                infoLabel.Text = $"RPM: {Math.Round(point.X)}; Trailing Degrees: {Math.Round(point.Y)}°";
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Raises Y values by one degree, clamped to the Y axis maximum, in the mode chosen by the
        /// picker index. Index 0 changes the cursor point, 1 changes all points, 2 changes the
        /// cursor point and those left of it, 3 changes the cursor point and those right of it, and
        /// 4 copies the cursor's value to every point. Points are changed in place in the list the
        /// chart already holds, then the label is refreshed and the table is sent.
        /// </summary>
        private async void tuneUp_Tapped(object sender, EventArgs e)
        {
            try
            {
                List<ChartDataPoint> dataPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[0]).ItemsSource;
                double selectedX = ((List<ChartDataPoint>)((ScatterLineSeries)chart.Series[1]).ItemsSource)[0].X;
                double yMax = ((NumericYAxis)chart.Axes[1]).MaximumValue;
                double incrementer = 1;

                switch (tuningModePicker.SelectedIndex)
                {
                    // All
                    case 1:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                // Clamp example: with a maximum of 40, a Y of 39.5 would become
                                // 40.5, so it is set to 40 instead.
                                if (p.Y + incrementer <= yMax)
                                {
                                    p.Y += incrementer;
                                }
                                else
                                {
                                    p.Y = yMax;
                                }
                            }
                            break;
                        }
                    // Right
                    case 3:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                if (p.X >= selectedX)
                                {
                                    if (p.Y + incrementer <= yMax) 
                                    {
                                        p.Y += incrementer;
                                    }
                                    else
                                    {
                                        p.Y = yMax;
                                    }
                                }
                            }
                            break;
                        }
                    // Left
                    case 2:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                if (p.X <= selectedX)
                                {
                                    if (p.Y + incrementer <= yMax)
                                    {
                                        p.Y += incrementer;
                                    }
                                    else
                                    {
                                        p.Y = yMax;
                                    }
                                }
                            }
                            break;
                        }
                    // Individual
                    case 0:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                // Exact equality works because the cursor's X is always copied
                                // from a data point's X, or is 0, which matches the first point.
                                if (p.X == selectedX)
                                {
                                    if (p.Y + incrementer <= yMax)
                                        p.Y += incrementer;
                                    else
                                        p.Y = yMax;
                                    break;
                                }
                            }
                            break;
                        }
                    // This mode flattens the whole curve to the cursor point's current value and
                    // applies no increment, so it behaves the same in tuneUp, tuneDown and
                    // initialiseGraph.
                    case 4:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                if (p.X == selectedX)
                                {
                                    foreach (ChartDataPoint b in dataPoints)
                                    {
                                        b.Y = p.Y;
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                }

                ((ScatterLineSeries)chart.Series[0]).ItemsSource = dataPoints;
                SetGraphInfoLabel();
                await WriteGraphChange();
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Mirror of tuneUp_Tapped using the same picker indices, lowering values by one and
        /// clamping at the Y axis minimum instead of the maximum.
        /// </summary>
        private async void tuneDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                List<ChartDataPoint> dataPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[0]).ItemsSource;
                double selectedX = ((List<ChartDataPoint>)((ScatterLineSeries)chart.Series[1]).ItemsSource)[0].X;
                double yMin = ((NumericYAxis)chart.Axes[1]).MinimumValue;
                double incrementer = 1;

                switch (tuningModePicker.SelectedIndex)
                {
                    // All
                    case 1:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                // Clamp example: with a minimum of 0, a Y of 0.5 would become
                                // -0.5, so it is set to 0.
                                if (p.Y - incrementer >= yMin)
                                {
                                    p.Y -= incrementer;
                                }
                                else
                                {
                                    p.Y = yMin;
                                }
                            }
                            break;
                        }
                    // Right
                    case 3:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                if (p.X >= selectedX)
                                {
                                    if (p.Y - incrementer >= yMin)
                                    {
                                        p.Y -= incrementer;
                                    }
                                    else
                                    {
                                        p.Y = yMin;
                                    }
                                }
                            }
                            break;
                        }
                    // Left
                    case 2:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                if (p.X <= selectedX)
                                {
                                    if (p.Y - incrementer >= yMin)
                                    {
                                        p.Y -= incrementer;
                                    }
                                    else
                                    {
                                        p.Y = yMin;
                                    }
                                }
                            }
                            break;
                        }
                    // Individual
                    case 0:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                if (p.X == selectedX)
                                {
                                    if (p.Y - incrementer >= yMin)
                                        p.Y -= incrementer;
                                    else
                                        p.Y = yMin;
                                    break;
                                }
                            }
                            break;
                        }
                    // All To This RPM
                    case 4:
                        {
                            foreach (ChartDataPoint p in dataPoints)
                            {
                                if (p.X == selectedX)
                                {
                                    foreach (ChartDataPoint b in dataPoints)
                                    {
                                        b.Y = p.Y;
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                }

                ((ScatterLineSeries)chart.Series[0]).ItemsSource = dataPoints;
                SetGraphInfoLabel();
                await WriteGraphChange();
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Moves the cursor one point left by replacing series 1 with a new full-height line at the
        /// previous point's X. This only changes the selection and the label; nothing is written to
        /// the device.
        /// </summary>
        private void tuneLeft_Tapped(object sender, EventArgs e)
        {
            try
            {
                int i = 0;
                List<ChartDataPoint> list = new List<ChartDataPoint>();
                List<ChartDataPoint> dataPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[i]).ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[1]).ItemsSource;
                ChartDataPoint chartPoint = dataPoints.Find(p => p.X == adjustmentPoints[0].X);
                int index = dataPoints.IndexOf(chartPoint);
                // At the first point the index is 0, so the cursor stays put. If the cursor
                // matches no point, IndexOf gives -1 and nothing moves.
                if (index > 0)
                {
                    list.Add(new ChartDataPoint(dataPoints[index - 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    list.Add(new ChartDataPoint(dataPoints[index - 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));
                    ((ScatterLineSeries)chart.Series[1]).ItemsSource = list;

                    SetGraphInfoLabel();
                }
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Moves the cursor one point right in the same way as tuneLeft_Tapped, also without
        /// writing to the device.
        /// </summary>
        private void tuneRight_Tapped(object sender, EventArgs e)
        {
            try
            {
                int i = 0;
                List<ChartDataPoint> list = new List<ChartDataPoint>();
                List<ChartDataPoint> dataPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[i]).ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[1]).ItemsSource;
                ChartDataPoint chartPoint = dataPoints.Find(p => p.X == adjustmentPoints[0].X);
                int index = dataPoints.IndexOf(chartPoint);
                // At the last point nothing moves. If the cursor matches no point, IndexOf gives
                // -1, which passes this test, so the cursor jumps to the first point.
                if (index < dataPoints.Count - 1)
                {
                    list.Add(new ChartDataPoint(dataPoints[index + 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    list.Add(new ChartDataPoint(dataPoints[index + 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));
                    ((ScatterLineSeries)chart.Series[1]).ItemsSource = list;

                    SetGraphInfoLabel();
                }
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Sets every point to the Y value under the cursor, the same as tuning mode 4, and then
        /// sends the table. The variable y holds the cursor's X. If no point matches it, no values
        /// change, but the table is still sent.
        /// </summary>
        private async void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                List<ChartDataPoint> dataPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[0]).ItemsSource;
                double y = ((List<ChartDataPoint>)((ScatterLineSeries)chart.Series[1]).ItemsSource)[0].X;
                foreach (ChartDataPoint p in dataPoints)
                {
                    if (p.X == y)
                    {
                        foreach (ChartDataPoint b in dataPoints)
                        {
                            b.Y = p.Y;
                        }
                        break;
                    }
                }

                ((ScatterLineSeries)chart.Series[0]).ItemsSource = dataPoints;
                SetGraphInfoLabel();
                await WriteGraphChange();
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        /// <summary>
        /// Hands off to the host with no local exception handling, unlike the other handlers.
        /// </summary>
        void flashWrite_Tapped(System.Object sender, System.EventArgs e)
        {
            FlashWriteCallback.Invoke();
        }

        /// <summary>
        /// Saves the mode in the view model so a newly built page can restore it in its
        /// constructor.
        /// </summary>
        private void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                ((BaseViewModel)BindingContext).GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        void tuneMenu_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)BindingContext;
                // Toggles the tuning options panel size: 0 becomes 175, and any nonzero value
                // becomes 0.
                if (vm.GraphTuneOptionsSize == 0)
                {
                    vm.GraphTuneOptionsSize = 175;
                }
                else
                {
                    vm.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x);
            }
        }

        #endregion

    }
}
