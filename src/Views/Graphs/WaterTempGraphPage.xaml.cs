/*
 * Plots the shared connected device's water-temperature compensation tables as scatter lines and
 * lets the user raise or lower their points. Selection state lives in the background colours of
 * the image controls: LimeGreen marks the chosen table and the show-all toggle, and BindGraph,
 * SetGraphInfoLabel and both tune handlers read those colours rather than fields. BindGraph builds
 * series 0 to 3 from SetupTableData, places the adjustment marker in series 4 and refreshes the
 * info label; it runs at construction and on each "ReloadPage" message while the page is shown.
 * The tune handlers edit the selected series' points in place according to the tuning-mode picker,
 * clamp them to the Y axis range, then refresh the label and await writeGraphData. Each method
 * catches its exceptions and reports them through App Center Crashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Axis = Infragistics.XamarinForms.Controls.Charts.Axis;
using SolidColorBrush = Infragistics.XamarinForms.SolidColorBrush;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaterTempGraphPage : ContentPage
    {
        /// <summary>
        /// Last allocated width and height, compared in OnSizeAllocated so UpdateLayout only runs
        /// when the size actually changes.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Invoked with "ChartsPage" from OnDisappearing.
        /// </summary>
        Action<string> SetActiveRealTimePageCallback;
        Action FlashWriteCallback;
        Action<byte[]> GraphWriteCallback;

        public WaterTempGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            try
            {
                // InitializeComponent must run first, because every statement below touches
                // controls created from the XAML.
                InitializeComponent();
                BindingContext = vm;
                SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                FlashWriteCallback = flashWriteCallback;
                GraphWriteCallback = graphWriteCallback;

                // Seeds the stored size from the page's current size, so the first OnSizeAllocated
                // with different dimensions triggers UpdateLayout.
                width = Width;
                height = Height;

                //Select start prime pulse by default
                waterCompensationStartPrimePulseImage.BackgroundColor = Color.LimeGreen;
                // Only one table image should be LimeGreen at a time, since the later if/else
                // chains stop at the first green image they find; the other three are cleared
                // here.
                waterCompensationTPSAccelerationImage.BackgroundColor = Color.Transparent;
                waterCompensationMAPAccelerationImage.BackgroundColor = Color.Transparent;
                waterCompensationStartEnrichmentImage.BackgroundColor = Color.Transparent;

                //show all lines if set
                if (vm.ShowAllGraphLines)
                {
                    // BindGraph treats any non-transparent colour on showHideImage as show all
                    // lines, so this must be set before BindGraph runs below.
                    showHideImage.BackgroundColor = Color.LimeGreen;
                }
                else
                {
                    showHideImage.BackgroundColor = Color.Transparent;
                }
                // The picker index chosen here decides which branch of the switch in tuneUp_Tapped
                // and tuneDown_Tapped applies.
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;
                // Draws the initial graph from whatever table data the shared device holds at
                // construction time.
                BindGraph();
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                //Reload page subscription
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // The message may arrive off the UI thread, so the rebind is marshalled onto
                    // the main thread before touching chart controls.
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
                // Invoked before unsubscribing, so if the callback throws, the catch runs and the
                // "ReloadPage" subscription stays in place.
                SetActiveRealTimePageCallback.Invoke("ChartsPage");
                // Pairs with the Subscribe in OnAppearing, so reload messages only rebind the
                // graph while this page is visible.
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                // The base call runs before the size check, so the page's own layout happens even
                // when nothing has changed.
                base.OnSizeAllocated(width, height); //must be called

                // Exact comparison of doubles: any change at all, including a rotation that swaps
                // width and height, counts as new and triggers UpdateLayout.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;

                    //the width/height have changed
                    UpdateLayout();
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }


        }

        /// <summary>
        /// Chooses the grid for the current orientation from the stored size: landscape when width
        /// is strictly greater than height, otherwise portrait. Equal sides count as portrait.
        /// </summary>
        private void UpdateLayout()
        {
            try
            {
                if (width > height)
                {
                    horizontalGridView.IsVisible = true;
                    verticalGridView.IsVisible = false;
                    // In landscape the rotate-device hint animation is stopped; in portrait it
                    // plays, prompting the user to turn the device.
                    rotateDeviceImage.IsAnimationPlaying = false;
                }
                else
                {
                    horizontalGridView.IsVisible = false;
                    verticalGridView.IsVisible = true;
                    rotateDeviceImage.IsAnimationPlaying = true;
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }
        /// <summary>
        /// Rebuilds the four table series from the shared device's SetupTableData, recolours the
        /// axis titles and info label for the highlighted table, and places the adjustment marker
        /// the first time only. Series indexes are fixed: 0 start prime pulse, 1 TPS acceleration,
        /// 2 MAP acceleration, 3 start enrichment, 4 adjustment marker.
        /// </summary>
        private void BindGraph()
        {
            try
            {
                // Lists for unselected tables stay empty, so their series draw nothing once
                // assigned below.
                List<ChartDataPoint> startPrimePulsePoints = new List<ChartDataPoint>();
                List<ChartDataPoint> accelerationPoints = new List<ChartDataPoint>();
                List<ChartDataPoint> compressionPoints = new List<ChartDataPoint>();
                List<ChartDataPoint> startEnrichmentPoints = new List<ChartDataPoint>();

                //Clear itemsSources to avoid transition animations on bind
                ((ScatterLineSeries)chart.Series[0]).ItemsSource = null;
                ((ScatterLineSeries)chart.Series[1]).ItemsSource = null;
                ((ScatterLineSeries)chart.Series[2]).ItemsSource = null;
                ((ScatterLineSeries)chart.Series[3]).ItemsSource = null;

                // Flags deciding which tables are plotted; without show-all, at most one is set,
                // following the same priority order as the colour chain below.
                bool startPrimePulseSelected = false;
                bool accelerationSelected = false;
                bool compressionSelected = false;
                bool startEnrichmentSelected = false;

                //if not transparent => show all lines
                if (showHideImage.BackgroundColor != Color.Transparent)
                {
                    // Show-all plots every table, but the title and colours below still follow the
                    // single highlighted image.
                    startPrimePulseSelected = true;
                    accelerationSelected = true;
                    compressionSelected = true;
                    startEnrichmentSelected = true;
                }
                else
                {
                    //select single lines
                    if (waterCompensationStartPrimePulseImage.BackgroundColor == Color.LimeGreen)//start prime pulse
                    {
                        startPrimePulseSelected = true;
                    }
                    else if (waterCompensationTPSAccelerationImage.BackgroundColor == Color.LimeGreen) //tps (acceleration)
                    {
                        accelerationSelected = true;
                    }
                    else if (waterCompensationMAPAccelerationImage.BackgroundColor == Color.LimeGreen) //map (compression acceleration)
                    {
                        compressionSelected = true;
                    }
                    else if (waterCompensationStartEnrichmentImage.BackgroundColor == Color.LimeGreen) //start enrichment
                    {
                        startEnrichmentSelected = true;
                    }
                }

                // If no table image is LimeGreen, none of these branches runs and the title and
                // colours keep their previous values.
                if (waterCompensationStartPrimePulseImage.BackgroundColor == Color.LimeGreen) //start prime pulse
                {
                    YAxis.TitleTextColor = new SolidColorBrush(Color.Green);
                    XAxis.TitleTextColor = new SolidColorBrush(Color.Green);
                    infoLabel.TextColor = Color.Green;
                    title.Text = "Water Temperature Graph - Start Prime Pulse (x10)";
                }
                else if (waterCompensationTPSAccelerationImage.BackgroundColor == Color.LimeGreen) //tps (acceleration)
                {
                    YAxis.TitleTextColor = new SolidColorBrush(Color.Blue);
                    XAxis.TitleTextColor = new SolidColorBrush(Color.Blue);
                    infoLabel.TextColor = Color.Blue;
                    title.Text = "Water Temperature Graph - Tps Acceleration";
                }
                else if (waterCompensationMAPAccelerationImage.BackgroundColor == Color.LimeGreen) //map (compression acceleration)
                {
                    YAxis.TitleTextColor = new SolidColorBrush(Color.Orange);
                    XAxis.TitleTextColor = new SolidColorBrush(Color.Orange);
                    infoLabel.TextColor = Color.Orange;
                    title.Text = "Water Temperature Graph - MAP Acceleration";
                }
                else if (waterCompensationStartEnrichmentImage.BackgroundColor == Color.LimeGreen) //start enrichment
                {
                    YAxis.TitleTextColor = new SolidColorBrush(Color.Red);
                    XAxis.TitleTextColor = new SolidColorBrush(Color.Red);
                    infoLabel.TextColor = Color.Red;
                    title.Text = "Water Temperature Graph - Start Enrichment";
                }

                // X is the temperature in °C: the first table entry sits at -40 and each following
                // entry adds 10. For example, entries 0, 1 and 2 map to -40, -30 and -20, and a
                // stored value of 55 becomes Y = 5.5 after dividing by 10.
                var tableChartItem = -40;
                if (startPrimePulseSelected)
                {
                    //Start Prime Pulse
                    foreach (var waterCompensation in App.SharedConnectedDevice.SetupTableData.WaterPrimeChartData)
                    {
                        startPrimePulsePoints.Add(new ChartDataPoint(tableChartItem,
                            Convert.ToDouble(waterCompensation) / 10));

                        tableChartItem = tableChartItem + 10;
                    }
                }

                // Reset before each table so every series starts at the same -40 X origin, whether
                // or not the previous table was plotted.
                tableChartItem = -40;
                if (accelerationSelected)
                {
                    //Acceleration
                    foreach (var acceleration in App.SharedConnectedDevice.SetupTableData.WaterAccTPSChartData)
                    {
                        // Same scaling as the start prime pulse table: each raw value is divided
                        // by 10 for plotting.
                        accelerationPoints.Add(new ChartDataPoint(tableChartItem,
                            Convert.ToDouble(acceleration) / 10));

                        tableChartItem = tableChartItem + 10;
                    }
                }

                // Reset before the MAP table so its points also start at -40.
                tableChartItem = -40;
                if (compressionSelected)
                {
                    //Compression
                    foreach (var acceleration in App.SharedConnectedDevice.SetupTableData.WaterAccMAPChartData)
                    {
                        // MAP acceleration values are scaled by the same factor of 10.
                        compressionPoints.Add(new ChartDataPoint(tableChartItem,
                            Convert.ToDouble(acceleration) / 10));

                        tableChartItem = tableChartItem + 10;
                    }
                }

                // Reset before the start enrichment table so its points also start at -40.
                tableChartItem = -40;
                if (startEnrichmentSelected)
                {
                    //start Enrichment
                    foreach (var waterCompensation in App.SharedConnectedDevice.SetupTableData.WaterStartEnrichmentChartData)
                    {
                        // Start enrichment values are scaled by the same factor of 10.
                        startEnrichmentPoints.Add(new ChartDataPoint(tableChartItem,
                            Convert.ToDouble(waterCompensation) / 10));

                        tableChartItem = tableChartItem + 10;
                    }
                }


                ((ScatterLineSeries)chart.Series[0]).ItemsSource = startPrimePulsePoints;
                ((ScatterLineSeries)chart.Series[1]).ItemsSource = accelerationPoints;
                ((ScatterLineSeries)chart.Series[2]).ItemsSource = compressionPoints;
                ((ScatterLineSeries)chart.Series[3]).ItemsSource = startEnrichmentPoints;

                //Adjustment overlay
                if (((ScatterLineSeries)chart.Series[4]).ItemsSource == null)
                {
                    // Built only when series 4 has no data yet, so later rebinds keep the marker
                    // where it was. It is a vertical segment at the X axis minimum, spanning the Y
                    // axis from minimum to maximum. Its first point's X is the adjustment position
                    // read by SetGraphInfoLabel and the tune handlers.
                    List<ChartDataPoint> SPPAdjustmentPoints = new List<ChartDataPoint>()
                    {
                        new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue, ((NumericYAxis)chart.Axes[1]).MinimumValue),
                        new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue, ((NumericYAxis)chart.Axes[1]).MaximumValue)
                    };
                    ((ScatterLineSeries)chart.Series[4]).ItemsSource = SPPAdjustmentPoints;
                }

                // Runs after the series are assigned because the label reads the selected series'
                // ItemsSource.
                SetGraphInfoLabel();
      
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        /// <summary>
        /// Shows the temperature and value of the first point in the highlighted table whose X is
        /// at or right of the marker's X. If that series is empty or no point qualifies, First
        /// throws, the catch records it and the label keeps its old text.
        /// </summary>
        public void SetGraphInfoLabel()
        {
            try
            {
                // Defaults to series 0 (start prime pulse) when neither of the other three images
                // is LimeGreen; checked in the order TPS, MAP, start enrichment.
                int lineSelected = 0;
                if (waterCompensationTPSAccelerationImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 1;
                }
                else if (waterCompensationMAPAccelerationImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 2;
                }
                else if (waterCompensationStartEnrichmentImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 3;
                }

                List<ChartDataPoint> chartMainPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[lineSelected]).ItemsSource;
                List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[4]).ItemsSource;
                // With the marker at its initial position, the X axis minimum, this finds the
                // first plotted point, for example X = -40 when the axis minimum is at or below
                // -40.
                var point = chartMainPoints.First(x => x.X >= adjustmentPoints[0].X);

                // X is rounded to 2 decimals and Y to 1 decimal; Y is the table value already
                // divided by 10 in BindGraph.
                infoLabel.Text = "Temperature: " + Math.Round(point.X, 2) + " °C; Milliseconds: " + Math.Round(point.Y, 1);
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }
        /// <summary>
        /// Raises points of the highlighted series in place according to the tuning mode, caps them
        /// at the Y axis maximum, then refreshes the label and awaits writeGraphData. Because the
        /// ChartDataPoint objects are changed directly, the lists built in BindGraph hold the
        /// edited values until the next rebind replaces them.
        /// </summary>
        private async void tuneUp_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Same priority and default as SetGraphInfoLabel, so the edited series is the one
                // the label describes.
                int lineSelected = 0;
                if (waterCompensationTPSAccelerationImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 1;
                }
                else if (waterCompensationMAPAccelerationImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 2;
                }
                else if (waterCompensationStartEnrichmentImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 3;
                }

                // The list instance assigned in BindGraph; the cast succeeds because BindGraph
                // always assigns a List<ChartDataPoint>.
                List<ChartDataPoint> mainChartPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[lineSelected]).ItemsSource;

                //get current adj point x
                double adjPointX = ((List<ChartDataPoint>)((ScatterLineSeries)chart.Series[4]).ItemsSource)[0].X;

                //get max y
                double maximumYValue = (((NumericYAxis)chart.Axes[1]).MaximumValue);

                //Get and set value to increment by
                double IncrementSetting = 1.0;
                // Fine steps of 0.1 apply only when the increment-mode image's Source string
                // exactly equals this text; any other source keeps the step at 1.0.
                if (waterCompensationIncrementModeImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    IncrementSetting = .1;
                }

                //get tuning mode and perform operations
                var tuningModeIndex = tuningModePicker.SelectedIndex;
                // Picker indexes: 0 single point, 1 all points, 2 points at or left of the marker,
                // 3 points at or right of the marker, 4 all points set to the marker point's
                // value. Any other index changes nothing, but the label refresh and write below
                // still run.
                switch (tuningModeIndex)
                {
                    case 1: //all
                        foreach (var pointObject in mainChartPoints)
                        {
                            // Clamped at the axis maximum: with a maximum of 25, a step of 1 and Y
                            // = 24.5, the sum 25.5 exceeds the limit, so Y becomes 25.
                            if ((pointObject.Y + IncrementSetting) <= maximumYValue)
                            {
                                pointObject.Y = pointObject.Y + IncrementSetting;
                            }
                            else
                            {
                                pointObject.Y = maximumYValue;
                            }
                        }
                        break;
                    case 3: //forwards           
                        foreach (var pointObject in mainChartPoints)
                        {
                            // Points exactly at the marker's X are included, as they are in the
                            // backwards case.
                            if (pointObject.X >= adjPointX)
                            {
                                if ((pointObject.Y + IncrementSetting) <= maximumYValue)
                                {
                                    pointObject.Y = pointObject.Y + IncrementSetting;
                                }
                                else
                                {
                                    pointObject.Y = maximumYValue;
                                }
                            }
                        }
                        break;
                    case 2: //backwards
                        foreach (var pointObject in mainChartPoints)
                        {
                            // Inclusive comparison, so the point under the marker moves in both
                            // directional modes.
                            if (pointObject.X <= adjPointX)
                            {
                                if ((pointObject.Y + IncrementSetting) <= maximumYValue)
                                {
                                    pointObject.Y = pointObject.Y + IncrementSetting;
                                }
                                else
                                {
                                    pointObject.Y = maximumYValue;
                                }
                            }
                        }
                        break;
                    case 0: //single
                        foreach (var pointObject in mainChartPoints)
                        {
                            // Exact floating-point equality: a point changes only if its X equals
                            // the marker's X. X values are multiples of 10 from -40, so a marker
                            // at any other X changes nothing.
                            if (pointObject.X == adjPointX)
                            {
                                if ((pointObject.Y + IncrementSetting) <= maximumYValue)
                                {
                                    pointObject.Y = pointObject.Y + IncrementSetting;
                                }
                                else
                                {
                                    pointObject.Y = maximumYValue;
                                }
                                // Stops after the first matching point, so at most one point
                                // moves.
                                break;
                            }
                        }
                        break;
                    case 4: //all at level - single
                            //get the adj points y
                        foreach (var pointObject in mainChartPoints)
                        {
                            // No increment is applied in this mode: every point takes the Y of the
                            // first point whose X equals the marker's X. If no point matches,
                            // nothing changes.
                            if (pointObject.X == adjPointX)
                            {
                                double adjPointY = pointObject.Y;
                                foreach (var pointObject2 in mainChartPoints)
                                {
                                    pointObject2.Y = adjPointY;
                                }
                                break; //exit the foreach point loop
                            }
                        }
                        break;
                }

                ((ScatterLineSeries)chart.Series[lineSelected]).ItemsSource = mainChartPoints;
                // Refreshes the label from the edited points before writing, so the display
                // reflects the change even if the write fails.
                SetGraphInfoLabel();
                // Passes this page as sender with empty event args; any exception from the awaited
                // call is caught and reported below.
                await writeGraphData(this, EventArgs.Empty);
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        /// <summary>
        /// Mirror of tuneUp_Tapped: lowers points in place by the step, bounded below by the Y axis
        /// minimum, with the same mode indexes, series selection and label refresh, then awaits
        /// writeGraphData.
        /// </summary>
        private async void tuneDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Same series priority as tuneUp_Tapped and SetGraphInfoLabel, defaulting to
                // series 0.
                int lineSelected = 0;
                if (waterCompensationTPSAccelerationImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 1;
                }
                else if (waterCompensationMAPAccelerationImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 2;
                }
                else if (waterCompensationStartEnrichmentImage.BackgroundColor == Color.LimeGreen)
                {
                    lineSelected = 3;
                }

                List<ChartDataPoint> mainChartPoints = (List<ChartDataPoint>)((ScatterLineSeries)chart.Series[lineSelected]).ItemsSource;

                //get current adj point x
                double adjPointX = ((List<ChartDataPoint>)((ScatterLineSeries)chart.Series[4]).ItemsSource)[0].X;

                //get Min y
                double minimumYValue = (((NumericYAxis)chart.Axes[1]).MinimumValue);

                //Get and set value to increment by
                double IncrementSetting = 1.0;
                // Same exact string match on the increment-mode image as in tuneUp_Tapped decides
                // between steps of 1.0 and 0.1.
                if (waterCompensationIncrementModeImage.Source.ToString() == "File: icon_decimaldecrease.png")
                {
                    IncrementSetting = .1;
                }

                //get tuning mode and perform operations
                var tuningModeIndex = tuningModePicker.SelectedIndex;
                switch (tuningModeIndex)
                {
                    case 1: //all
                        foreach (var pointObject in mainChartPoints)
                        {
                            // Clamped at the axis minimum: with a minimum of 0, a step of 1 and Y
                            // = 0.4, the difference -0.6 is below the limit, so Y becomes 0.
                            if ((pointObject.Y - IncrementSetting) >= minimumYValue)
                            {
                                pointObject.Y = pointObject.Y - IncrementSetting;
                            }
                            else
                            {
                                pointObject.Y = (minimumYValue);
                            }
                        }
                        break;
                    case 3: //forwards           
                        foreach (var pointObject in mainChartPoints)
                        {
                            // Includes the point exactly at the marker's X, matching the backwards
                            // case.
                            if (pointObject.X >= adjPointX)
                            {
                                if ((pointObject.Y - IncrementSetting) >= minimumYValue)
                                {
                                    pointObject.Y = pointObject.Y - IncrementSetting;
                                }
                                else
                                {
                                    pointObject.Y = (minimumYValue);
                                }
                            }
                        }
                        break;
                    case 2: //backwards
                        foreach (var pointObject in mainChartPoints)
                        {
                            if (pointObject.X <= adjPointX)
                            {
                                if ((pointObject.Y - IncrementSetting) >= minimumYValue)
                                {
                                    pointObject.Y = pointObject.Y - IncrementSetting;
                                }
                                else
                                {
                                    pointObject.Y = (minimumYValue);
                                }
                            }
                        }
                        break;
                    case 0: //single
                        foreach (var pointObject in mainChartPoints)
                        {
                            // Exact X equality with the marker, as in tuneUp_Tapped; at most one
                            // point moves.
                            if (pointObject.X == adjPointX)
                            {
                                if ((pointObject.Y - IncrementSetting) >= minimumYValue)
                                {
                                    pointObject.Y = pointObject.Y - IncrementSetting;
                                }
                                else
                                {
                                    pointObject.Y = (minimumYValue);
                                }
                                break;
                            }
                        }
                        break;
                    case 4: //all at level - single
                            //get the adj points y
                        foreach (var pointObject in mainChartPoints)
                        {
                            // Identical to the level mode in tuneUp_Tapped: every point copies the
                            // Y of the first point at the marker's X, with no step applied.
                            if (pointObject.X == adjPointX)
                            {
                                double adjPointY = pointObject.Y;
                                foreach (var pointObject2 in mainChartPoints)
                                {
                                    pointObject2.Y = adjPointY;
                                }
                                break; //exit the foreach point loop
                            }
                        }
                        break;
                }
                ((ScatterLineSeries)chart.Series[lineSelected]).ItemsSource = mainChartPoints;
                // Label first, then write, in the same order as tuneUp_Tapped.
                SetGraphInfoLabel();
                await writeGraphData(this, EventArgs.Empty);
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }
    }
}
