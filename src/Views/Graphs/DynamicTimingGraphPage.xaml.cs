/*
 * Shows a device's ignition timing table as a chart and lets the user edit it point by point,
 * sending each edit back to the device. BindGraph reads the shared TimingChartData, resizes it to
 * RPMRange, and plots one point per byte with X as the index and Y as the byte value. A vertical
 * two-point line in series 1 acts as a cursor; the arrow handlers move it and the up, down and
 * initialise handlers change the plotted points around it. After each change, WriteGraphChange
 * turns the plotted Y values back into bytes and passes a 0xDC-prefixed packet to the graph write
 * callback. The view model holds the tuning mode and the size of the options panel, and a
 * "ReloadPage" message rebuilds the chart while the page is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using MyApp.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicTimingGraphPage : ContentPage
    {
        /// <summary>
        /// Last size passed to UpdateLayout, so OnSizeAllocated can skip calls where the size has
        /// not changed.
        /// </summary>
        double width;
        double height;

        /// <summary>
        /// Called with "ChartsPage" when this page disappears.
        /// </summary>
        Action<string> SetActiveRealTimePageCallback;
        /// <summary>
        /// Invoked as is by flashWrite_Tapped, which has no try/catch of its own.
        /// </summary>
        Action FlashWriteCallback;
        /// <summary>
        /// Receives the 151-byte packet built by WriteGraphChange: a 0xDC header followed by 150
        /// timing bytes.
        /// </summary>
        Action<byte[]> GraphWriteCallback;

        /// <summary>
        /// Any exception is reported to App Center and swallowed, so the page can still open with
        /// some steps not done. InitializeComponent has to run first, because the picker and chart
        /// fields are created by it and are used by the later steps.
        /// </summary>
        public DynamicTimingGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            try
            {
                InitializeComponent();

                // Xamarin.Forms reports -1 for Width and Height before layout, so the first real
                // allocation always counts as a change and sets the layout.
                width = Width;
                height = Height;

                BindingContext = vm;

                SetActiveRealTimePageCallback = setActiveRealTimePageCallback;

                FlashWriteCallback = flashWriteCallback;

                GraphWriteCallback = graphWriteCallback;

                // Restores the tuning mode chosen earlier; tuningModePicker_SelectedIndexChanged
                // writes it back to the same property.
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;

                BindGraph();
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
                // The subscription only lasts while the page is visible and is removed in
                // OnDisappearing. BindGraph is marshalled to the main thread because it changes
                // chart series, and the message may be sent from another thread.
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

        protected override void OnDisappearing()
        {
            try
            {
                // Reports "ChartsPage" as the active real-time page once this page is no longer
                // shown.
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
                base.OnSizeAllocated(width, height); //must be called

                // UpdateLayout runs only when the size really changes, not on every layout pass
                // that repeats the same size.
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
                // A square size (width equal to height) counts as portrait. The portrait branch
                // shows the vertical grid and plays the rotate-device animation.
                if(width > height) //landscape
                {
                    horizontalGridView.IsVisible = true;
                    verticalGridView.IsVisible = false;
                    rotateDeviceImage.IsAnimationPlaying = false;
                }
                else //portrait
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

        /// <summary>
        /// Rebuilds series 0 from the stored table, resets the cursor to X = 0 and sets the split
        /// marker. This means any cursor position is lost on each reload. Any exception is reported
        /// and leaves the series as far as they got.
        /// </summary>
        void BindGraph()
        {
            try
            {
                List<ChartDataPoint> chartData = new List<ChartDataPoint>();
                int i = 0;

                // If the table is shorter than RPMRange, it is extended and the new slots are
                // filled with its last original byte. For example, a length of 100 and an RPMRange
                // of 120 gives a start index of 101. The loop then writes data[100] through
                // data[119], each with the value of data[99].
                if (App.SharedConnectedDevice.SetupTableData.RPMRange > App.SharedConnectedDevice.SetupTableData.TimingChartData.Length)
                {
                    byte[] data = App.SharedConnectedDevice.SetupTableData.TimingChartData;

                    Array.Resize(ref data, App.SharedConnectedDevice.SetupTableData.RPMRange);

                    i = App.SharedConnectedDevice.SetupTableData.TimingChartData.Length + 1; //start index

                    int startIndex = i;

                    //iterate through the gap
                    for (; i <= App.SharedConnectedDevice.SetupTableData.RPMRange; i++)
                    {
                        // startIndex - 2 is the old length minus one, so this is always the last
                        // original byte, not the slot just before i.
                        data[i - 1] = data[startIndex - 2];
                    }
                    
                    App.SharedConnectedDevice.SetupTableData.TimingChartData = data;
                }
                else
                {
                    // Otherwise the table is cut down to RPMRange bytes, or kept the same when the
                    // lengths are equal. The resized array is stored back on the shared device
                    // data.
                    byte[] data = App.SharedConnectedDevice.SetupTableData.TimingChartData;

                    Array.Resize(ref data, App.SharedConnectedDevice.SetupTableData.RPMRange);

                    App.SharedConnectedDevice.SetupTableData.TimingChartData = data;
                }
                


                i = 0;

                XAxis.MaximumValue = App.SharedConnectedDevice.SetupTableData.RPMRange;

                // Each byte becomes a point at X = its index, so the X values run 0, 1, 2 …
                // RPMRange - 1. The break on RPMRange matches the array length set above.
                foreach (byte b in App.SharedConnectedDevice.SetupTableData.TimingChartData)
                {
                    chartData.Add(new ChartDataPoint(i, b));
                    i++;
                    if (i == App.SharedConnectedDevice.SetupTableData.RPMRange)
                        break;
                }

                chart.Series[0].ItemsSource = chartData;



                i = 0;

                // The cursor is a vertical line drawn at one X from the Y axis minimum to its
                // maximum. Handlers read its X from element [0].
                List<ChartDataPoint> rtDataCollection = new List<ChartDataPoint>()
                {
                    new ChartDataPoint(i, YAxis.MinimumValue),
                    new ChartDataPoint(i, YAxis.MaximumValue)
                };

                chart.Series[1].ItemsSource = rtDataCollection;

                // The split marker is built only the first time. Later reloads keep the old
                // marker, even if TimingGraphSplit has changed.
                if(chart.Series[3].ItemsSource == null)
                {

                    // The marker is a vertical line at TimingGraphSplit, from the axis minimum up
                    // to Y = 30.
                    List<ChartDataPoint> onePointOverlay = new List<ChartDataPoint>()
                    {
                        new ChartDataPoint(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.TimingGraphSplit), YAxis.MinimumValue),
                        new ChartDataPoint(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.TimingGraphSplit), 30),
                    };
                    chart.Series[3].ItemsSource = onePointOverlay;
                }

                SetGraphInfoLabel();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Rebuilds TimingChartData from series 0 and sends it. Only the first 150 points are used;
        /// if there are fewer, the remaining bytes stay 0. Convert.ToByte rounds each Y to the
        /// nearest whole number and throws OverflowException outside 0–255. Any exception is
        /// reported, and nothing is sent.
        /// </summary>
        public async System.Threading.Tasks.Task WriteGraphChange()
        {
            try
            {
                App.SharedConnectedDevice.SetupTableData.TimingChartData = new byte[150];
                App.SharedConnectedDevice.SetupTableData.TimingChartData = new byte[150];
                
                int i = 0;

                // Relies on series 0 holding the List<ChartDataPoint> set by BindGraph; any other
                // source type makes this cast throw.
                foreach (ChartDataPoint cdp in ((List<ChartDataPoint>)chart.Series[0].ItemsSource).Take(150))
                {
                    App.SharedConnectedDevice.SetupTableData.TimingChartData[i] = Convert.ToByte(cdp.Y);
                    i++;
                }

                // Packet layout: index 0 is the 0xDC header, and indexes 1 to 150 are the table
                // bytes in order.
                byte[] data = new byte[151];

                data[0] = Convert.ToByte(0xDC);

                i = 1;

                foreach (byte b in App.SharedConnectedDevice.SetupTableData.TimingChartData)
                {
                    data[i] = b;
                    i++;
                }

                if (data.Length > 1)
                {
                    GraphWriteCallback.Invoke(data);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows the RPM and timing of the first plotted point whose X is at or past the cursor.
        /// For example, a point (45, 12) shows "RPM: 45; BTDC: 12°". Any exception, such as no
        /// matching point, is swallowed and leaves the label as it was.
        /// </summary>
        public void SetGraphInfoLabel()
        {
            try
            {
                List<ChartDataPoint> collection = (List<ChartDataPoint>)chart.Series[0].ItemsSource;

                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;

                ChartDataPoint specfiedChartData = collection.First(x => x.X >= adjustmentPoints[0].X);

                string strRPM = $"RPM: {Math.Round(specfiedChartData.X).ToString()}";

                string strDegrees = $"BTDC: {Math.Round(specfiedChartData.Y, 2).ToString()}°";

                infoLabel.Text = $"{strRPM}; {strDegrees}";
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Raises timing by 1 on the points chosen by the picker mode. Mode 0 changes only the
        /// cursor point, mode 1 all points, mode 2 points at or left of the cursor, mode 3 points
        /// at or right of it, and mode 4 copies the cursor point's Y to every point. Values are
        /// capped at the Y axis maximum: with a maximum of 40, a point at 39.5 becomes 40 rather
        /// than 40.5. The label is then refreshed and the table written to the device.
        /// </summary>
        async void tuneUp_Tapped(object sender, EventArgs e)
        {
            try
            {

                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
                
                var adjustmentRPM = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0];

                // chart.Axes[1] is treated as the numeric Y axis; a different axis order would
                // make this cast throw.
                var topRange = ((NumericYAxis)chart.Axes[1]).MaximumValue;

                double adjustmentPoint = 1;

                int selectedTuningMode = tuningModePicker.SelectedIndex;

                switch (selectedTuningMode)
                {
                    
                    // The loops change Y on the items of the same list that series 0 uses; no new
                    // list is built.
                    case 1: //Tune all
                        foreach(var cd in chartData)
                        {
                            if (cd.Y + adjustmentPoint <= topRange)
                            {
                                cd.Y += adjustmentPoint;
                            }
                            else
                            {
                                cd.Y = topRange;
                            }
                        }
                        break;

                    case 3:
                        
                        foreach (var cd in chartData)
                        {
                            if (cd.X >= adjustmentRPM.X)
                            {
                                if (cd.Y + adjustmentPoint <= topRange)
                                {
                                    cd.Y += adjustmentPoint;
                                }
                                else
                                {
                                    cd.Y = topRange;
                                }
                            }
                        }
                        break;

                    
                    case 2:
                        
                        foreach (var cd in chartData)
                        {
                            if (cd.X <= adjustmentRPM.X)
                            {
                                if (cd.Y + adjustmentPoint <= topRange)
                                {
                                    cd.Y += adjustmentPoint;
                                }
                                else
                                {
                                    cd.Y = topRange;
                                }
                            }
                        }
                        break;

                    case 0: //One point tune
                        // Matches on exact X equality, so a cursor X that is not a plotted X
                        // changes no point. The break stops after the first match.
                        foreach (var cd in chartData)
                        {
                            if (cd.X == adjustmentRPM.X)
                            {
                                if (cd.Y + adjustmentPoint <= topRange)
                                {
                                    cd.Y += adjustmentPoint;
                                }
                                else
                                {
                                    cd.Y = topRange;
                                }
                                break;
                            }
                        }
                        break;

                    case 4:
                        // Mode 4 applies no step and no cap. Every point, including the cursor
                        // point itself, takes the cursor point's current Y.
                        foreach (var cd in chartData)
                        {
                            if (cd.X == adjustmentRPM.X)
                            {
                                foreach (var cd2 in chartData)
                                {
                                    cd2.Y = cd.Y;
                                }
                                break;
                            }
                        }

                        break;
                }

                // The same list object is assigned back to series 0.
                chart.Series[0].ItemsSource = chartData;
                
                SetGraphInfoLabel();

                await WriteGraphChange();



            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same as tuneUp_Tapped but lowers timing by 1 and caps at the Y axis minimum. For
        /// example, with a minimum of 0, a point at 0.4 becomes 0. Mode 4 again copies the cursor
        /// point's Y to every point without changing it.
        /// </summary>
        async void tuneDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                
                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
                
                var adjustmentRPM = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0];

                // chart.Axes[1] is again treated as the numeric Y axis.
                var bottomRange = ((NumericYAxis)chart.Axes[1]).MinimumValue;

                double adjustmentPoint = 1;

                int selectedTuningMode = tuningModePicker.SelectedIndex;

                switch (selectedTuningMode)
                {
                    
                    // Same mode numbers as in tuneUp_Tapped: 1 for all points, 3 for at or right
                    // of the cursor, 2 for at or left, 0 for the cursor point only, and 4 to copy
                    // its value to every point.
                    case 1: //Tune all
                        foreach (var cd in chartData)
                        {
                            if (cd.Y - adjustmentPoint >= bottomRange)
                            {
                                cd.Y -= adjustmentPoint;
                            }
                            else
                            {
                                cd.Y = bottomRange;
                            }
                        }
                        break;

                    case 3:
                        
                        foreach (var cd in chartData)
                        {
                            if (cd.X >= adjustmentRPM.X)
                            {
                                if (cd.Y - adjustmentPoint >= bottomRange)
                                {
                                    cd.Y -= adjustmentPoint;
                                }
                                else
                                {
                                    cd.Y = bottomRange;
                                }
                            }
                        }

                        break;
                    
                    case 2:
                        
                        foreach (var cd in chartData)
                        {
                            if (cd.X <= adjustmentRPM.X)
                            {
                                if (cd.Y - adjustmentPoint >= bottomRange)
                                {
                                    cd.Y -= adjustmentPoint;
                                }
                                else
                                {
                                    cd.Y = bottomRange;
                                }
                            }
                        }

                        break;

                    case 0: //One point tune
                        foreach (var cd in chartData)
                        {
                            if (cd.X == adjustmentRPM.X)
                            {
                                if (cd.Y - adjustmentPoint >= bottomRange)
                                {
                                    cd.Y -= adjustmentPoint;
                                }
                                else
                                {
                                    cd.Y = bottomRange;
                                }
                                break;
                            }
                        }

                        break;

                    case 4:
                        foreach (var cd in chartData)
                        {
                            if (cd.X == adjustmentRPM.X)
                            {
                                foreach (var cd2 in chartData)
                                {
                                    cd2.Y = cd.Y;
                                }
                                break;
                            }
                        }
                        break;
                }

                chart.Series[0].ItemsSource = chartData;
                
                SetGraphInfoLabel();

                await WriteGraphChange();

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Moves the cursor one plotted point to the left. It finds the point whose X equals the
        /// cursor X and redraws the cursor at the previous point's X. At index 0, or when no point
        /// has that X, nothing changes. Only the cursor and label change, so nothing is sent to the
        /// device.
        /// </summary>
        void tuneLeft_Tapped(object sender, EventArgs e)
        {
            try
            {
                int i = 0;

                List<ChartDataPoint> revisedChartData = new List<ChartDataPoint>();

                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[i].ItemsSource;

                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;

                ChartDataPoint currentPoint = chartData.Find(p => p.X == adjustmentPoints[0].X);

                int currentIndex = chartData.IndexOf(currentPoint);

                if (currentIndex > 0)
                {
                    
                    // A new two-point list replaces the cursor series, keeping its full height
                    // from the axis minimum to its maximum.
                    revisedChartData.Add(new ChartDataPoint(chartData[currentIndex - 1].X, YAxis.MinimumValue));
                    revisedChartData.Add(new ChartDataPoint(chartData[currentIndex - 1].X, YAxis.MaximumValue));

                    chart.Series[1].ItemsSource = revisedChartData;

                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Moves the cursor one plotted point to the right, using the same point lookup as
        /// tuneLeft_Tapped. Nothing changes when the cursor is already on the last point.
        /// </summary>
        void tuneRight_Tapped(object sender, EventArgs e)
        {
            try
            {
                int i = 0;

                List<ChartDataPoint> revisedChartData = new List<ChartDataPoint>();

                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[i].ItemsSource;

                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;

                ChartDataPoint currentPoint = chartData.Find(p => p.X == adjustmentPoints[0].X);

                int currentIndex = chartData.IndexOf(currentPoint);

                if (currentIndex < chartData.Count - 1)
                {
                    // Replaces the cursor series with a new full-height line at the next point's
                    // X.
                    revisedChartData.Add(new ChartDataPoint(chartData[currentIndex + 1].X, YAxis.MinimumValue));
                    revisedChartData.Add(new ChartDataPoint(chartData[currentIndex + 1].X, YAxis.MaximumValue));

                    chart.Series[1].ItemsSource = revisedChartData;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Flattens the whole curve: every point takes the Y of the point at the cursor's X, and
        /// the result is written to the device. If no point has exactly that X, the data stays the
        /// same but is still sent.
        /// </summary>
        async void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {

                List<ChartDataPoint> chartData = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
                
                var adjustmentRPM = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0].X;

                foreach (var cd in chartData)
                {
                    if (cd.X == adjustmentRPM)
                    {
                        foreach (var cd2 in chartData)
                        {
                            cd2.Y = cd.Y;
                        }
                        break;
                    }
                }
                
                chart.Series[0].ItemsSource = chartData;

                SetGraphInfoLabel();

                // Sends the updated table through WriteGraphChange, which converts series 0 back
                // into the 0xDC packet.
                await WriteGraphChange();

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        
        /// <summary>
        /// Hands off to the constructor's flash write callback. Unlike the other handlers,
        /// exceptions are not caught here.
        /// </summary>
        void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        /// <summary>
        /// Storing the index on the view model lets a later page built with the same view model
        /// start in the same mode.
        /// </summary>
        void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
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
        /// Toggles the tune options panel size between 0 and 175. Any non-zero size counts as open
        /// and is set to 0.
        /// </summary>
        void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                var viewModel = (BaseViewModel)BindingContext;
                
                if(viewModel.GraphTuneOptionsSize == 0)
                {
                    viewModel.GraphTuneOptionsSize = 175;
                }
                else
                {
                    viewModel.GraphTuneOptionsSize = 0;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
