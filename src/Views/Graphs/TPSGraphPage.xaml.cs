/*
 * Shows one device table, held as bytes in
 * App.SharedConnectedDevice.SetupTableData.TPSCompensationChartData, as an editable line chart,
 * and sends each edit back through a callback. BindGraph turns the bytes into points in series 0
 * and places a vertical marker line in series 1. The tap handlers move the marker or shift point Y
 * values in place. Each edit then refreshes the info label and calls WriteGraphChange, which packs
 * the points back into bytes for GraphWriteCallback. Every handler catches its exceptions and
 * reports them to App Center, so a failed edit leaves the page open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TPSGraphPage : ContentPage
    {
        /// <summary>
        /// Last size seen by OnSizeAllocated, compared on each call so the layout switch only runs
        /// when the size actually changes.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Called with "ChartsPage" when this page disappears.
        /// </summary>
        private Action<string> SetActiveRealTimePageCallback;
        private Action FlashWriteCallback;
        /// <summary>
        /// Receives the 21-byte packet built by WriteGraphChange after every value edit.
        /// </summary>
        private Action<byte[]> GraphWriteCallback;

        /// <summary>
        /// Takes three host callbacks and the shared view model, restores the saved tuning mode and
        /// draws the chart from the device's current table.
        /// </summary>
        public TPSGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            try
            {
                this.InitializeComponent();
                this.BindingContext = vm;
                this.SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                this.FlashWriteCallback = flashWriteCallback;
                this.GraphWriteCallback = graphWriteCallback;

                // Width and Height are -1 before layout in Xamarin.Forms, so the first
                // OnSizeAllocated call always differs from these and runs UpdateLayout.
                width = this.Width;
                height = this.Height;

                // Setting this can raise tuningModePicker_SelectedIndexChanged, which stores the
                // same index back into the view model.
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;

                this.BindGraph();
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
                // Any sender posting "ReloadPage" makes the chart rebuild from the device table;
                // the rebuild runs on the main thread because it touches chart controls.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.BindGraph();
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
                // Unsubscribing here pairs with the subscribe in OnAppearing, so a hidden page
                // does not keep rebuilding its chart.
                this.SetActiveRealTimePageCallback("ChartsPage");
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

                // Layout is only switched when the size really changes, because this override can
                // be called many times with the same values.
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

        private void UpdateLayout()
        {
            try
            {
                // Landscape shows the horizontal grid and stops the rotate-device animation;
                // portrait or square shows the vertical grid and plays the animation.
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
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Rebuilds series 0 from the device bytes and then refreshes the label. Series 1 is only
        /// created when it is still empty, so a reload keeps the marker where the user left it.
        /// </summary>
        private void BindGraph()
        {
            try
            {
                var tpsDataPoints = new List<ChartDataPoint>();

                // Spreads the entries evenly over the X axis. For example, an axis maximum of 100
                // with 20 entries gives a step of 5 and X values 0, 5, …, 95. An empty table
                // divides by zero and gives an infinite step.
                double sectorLength = XAxis.MaximumValue / App.SharedConnectedDevice.SetupTableData.TPSCompensationChartData.Length;
                for (int i = 0; i < App.SharedConnectedDevice.SetupTableData.TPSCompensationChartData.Length; i++)
                {
                    // Stored bytes are offset by 100 for display, so a byte of 100 plots as 0 and
                    // a byte of 115 plots as 15; WriteGraphChange adds the 100 back.
                    tpsDataPoints.Add(new ChartDataPoint(i * sectorLength, App.SharedConnectedDevice.SetupTableData.TPSCompensationChartData[i] - 100));
                }

                chart.Series[0].ItemsSource = tpsDataPoints;

                if (chart.Series[1].ItemsSource == null)
                {
                    // The marker is two points at the same X running from the Y-axis minimum to
                    // its maximum. It starts at X 0, which matches the first data point exactly,
                    // so the == lookups in the tap handlers can find it.
                    var overlayAdjustmentDataPoint = new List<ChartDataPoint>()
                    {
                        new ChartDataPoint(0, YAxis.MinimumValue),
                        new ChartDataPoint(0, YAxis.MaximumValue),
                    };

                    chart.Series[1].ItemsSource = overlayAdjustmentDataPoint;
                }

                SetGraphInfoLabel();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Rebuilds the device table from the chart points and sends it with a leading command
        /// byte.
        /// </summary>
        public async Task WriteGraphChange()
        {
            try
            {
                var chartPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;

                // The table is replaced with a fresh 20-byte array. With fewer than 20 points the
                // rest stay zero; with more, the index overflows and the exception is caught
                // before anything is sent.
                App.SharedConnectedDevice.SetupTableData.TPSCompensationChartData = new byte[20];

                var i = 0;
                foreach (ChartDataPoint point in chartPoints)
                {
                    // Reverses the display offset: Y of -20 becomes byte 80. Convert.ToByte rounds
                    // to the nearest whole number and throws OverflowException when Y + 100 falls
                    // outside 0 to 255.
                    App.SharedConnectedDevice.SetupTableData.TPSCompensationChartData[i] = Convert.ToByte(point.Y + 100);

                    i++;
                }

                // The packet is the constant 203 followed by the 20 table bytes, 21 bytes in all.
                var data = new byte[21];

                data[0] = Convert.ToByte(203);

                i = 1;
                foreach (var value in App.SharedConnectedDevice.SetupTableData.TPSCompensationChartData)
                {
                    data[i] = value;

                    i++;
                }

                if (data.Length > 1)
                {
                    GraphWriteCallback(data);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows the X and Y of the first point at or right of the marker, both rounded, so the
        /// label follows the marker after every move or edit.
        /// </summary>
        public void SetGraphInfoLabel()
        {
            try
            {
                var chartPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
                var adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;
                var dataPoint = chartPoints.First(x => x.X >= adjustmentPoints[0].X);
                infoLabel.Text = $"TPS: {Math.Round(dataPoint.X)}%; Fuel: {Math.Round(dataPoint.Y)}%";
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Raises point values by 1 for the points chosen by the tuning mode. Each value is capped
        /// at the Y-axis maximum, so a point already at the top stays there.
        /// </summary>
        private async void tuneUp_Tapped(object sender, EventArgs e)
        {
            try
            {
                var tpsDataPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
                var xAdjustmentValue = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0].X;
                var yMaxValue = this.YAxis.MaximumValue;

                double multiplier = 1d;

                switch (tuningModePicker.SelectedIndex)
                {
                    // Mode 1 raises every point.
                    case 1:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.Y + multiplier <= yMaxValue)
                            {
                                point.Y += multiplier;
                            }
                            else
                            {
                                point.Y = yMaxValue;
                            }
                        }
                        break;

                    // Mode 3 raises the marker's point and every point to its right.
                    case 3:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.X >= xAdjustmentValue)
                            {
                                if (point.Y + multiplier <= yMaxValue)
                                {
                                    point.Y += multiplier;
                                }
                                else
                                {
                                    point.Y = yMaxValue;
                                }
                            }
                        }
                        break;


                    // Mode 2 raises the marker's point and every point to its left.
                    case 2:
                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.X <= xAdjustmentValue)
                            {
                                if (point.Y + multiplier <= yMaxValue)
                                {
                                    point.Y += multiplier;
                                }
                                else
                                {
                                    point.Y = yMaxValue;
                                }
                            }
                        }
                        break;
                    // Mode 0 raises only the point whose X equals the marker's X and stops after
                    // the first match. If no point matches, nothing changes.
                    case 0:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.X == xAdjustmentValue)
                            {
                                if (point.Y + multiplier <= yMaxValue)
                                {
                                    point.Y += multiplier;
                                }
                                else
                                {
                                    point.Y = yMaxValue;
                                }
                                break;
                            }
                        }
                        break;

                    // Mode 4 does not raise anything; it copies the marker point's Y to every
                    // point, flattening the curve to that value. This is the same as
                    // initialiseGraph_Tapped.
                    case 4:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.X == xAdjustmentValue)
                            {
                                foreach (ChartDataPoint valueToReplace in tpsDataPoints)
                                {
                                    valueToReplace.Y = point.Y;
                                }
                                break;
                            }
                        }
                        break;
                }

                // The points were changed in place, and the same list is assigned back before the
                // label and the write read it.
                chart.Series[0].ItemsSource = tpsDataPoints;

                this.SetGraphInfoLabel();

                await this.WriteGraphChange();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Mirror of tuneUp_Tapped: lowers the chosen points by 1 and floors them at the Y-axis
        /// minimum. Mode 4 copies the marker point's value to every point in the same way.
        /// </summary>
        private async void tuneDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                var tpsDataPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
                var xAdjustmentValue = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0].X;
                var yMinValue = this.YAxis.MinimumValue;

                double multiplier = 1d;

                switch (tuningModePicker.SelectedIndex)
                {
                    case 1:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.Y - multiplier >= yMinValue)
                            {
                                point.Y -= multiplier;
                            }
                            else
                            {
                                point.Y = yMinValue;
                            }
                        }
                        break;

                    case 3:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.X >= xAdjustmentValue)
                            {
                                if (point.Y - multiplier >= yMinValue)
                                {
                                    point.Y -= multiplier;
                                }
                                else
                                {
                                    point.Y = yMinValue;
                                }
                            }
                        }
                        break;

                    case 2:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.X <= xAdjustmentValue)
                            {
                                if (point.Y - multiplier >= yMinValue)
                                {
                                    point.Y -= multiplier;
                                }
                                else
                                {
                                    point.Y = yMinValue;
                                }
                            }
                        }
                        break;

                    case 0:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.X == xAdjustmentValue)
                            {
                                if (point.Y - multiplier >= yMinValue)
                                {
                                    point.Y -= multiplier;
                                }
                                else
                                {
                                    point.Y = yMinValue;
                                }
                                break;
                            }
                        }
                        break;

                    case 4:

                        foreach (ChartDataPoint point in tpsDataPoints)
                        {
                            if (point.X == xAdjustmentValue)
                            {
                                foreach (ChartDataPoint valueToReplace in tpsDataPoints)
                                {
                                    valueToReplace.Y = point.Y;
                                }
                                break;
                            }
                        }
                        break;
                }

                chart.Series[0].ItemsSource = tpsDataPoints;

                SetGraphInfoLabel();

                await WriteGraphChange();

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Moves the marker one data point to the left by building a new two-point vertical line at
        /// the previous point's X. Series 0 is left untouched and nothing is written to the device.
        /// </summary>
        private void tuneLeft_Tapped(object sender, EventArgs e)
        {
            try
            {
                var i = 0;

                var newTPSRegion = new List<ChartDataPoint>();

                var tpsDataPoints = (List<ChartDataPoint>)chart.Series[i].ItemsSource;
                var tpsAdjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;

                // The marker X is always copied from a data point, so exact equality finds it. If
                // nothing matches, Find returns null, IndexOf returns -1, and the guard below
                // blocks the move.
                var match = tpsDataPoints.Find(p => p.X == tpsAdjustmentPoints[0].X);

                int index = tpsDataPoints.IndexOf(match);

                // At the first point (index 0) the marker stays where it is.
                if (index >= 1)
                {
                    newTPSRegion.Add(new ChartDataPoint(tpsDataPoints[index - 1].X, YAxis.MinimumValue));
                    newTPSRegion.Add(new ChartDataPoint(tpsDataPoints[index - 1].X, YAxis.MaximumValue));

                    chart.Series[1].ItemsSource = newTPSRegion;

                    SetGraphInfoLabel();
                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Moves the marker one data point to the right, the same way tuneLeft_Tapped moves it
        /// left.
        /// </summary>
        private void tuneRight_Tapped(object sender, EventArgs e)
        {
            try
            {
                var i = 0;

                var newTPSRegion = new List<ChartDataPoint>();

                var tpsDataPoints = (List<ChartDataPoint>)chart.Series[i].ItemsSource;
                var tpsAdjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;

                var match = tpsDataPoints.Find(p => p.X == tpsAdjustmentPoints[0].X);

                int index = tpsDataPoints.IndexOf(match);

                // At the last point the marker stays. If there is no match, index -1 passes this
                // check and the marker jumps to the first point (index 0).
                if (index < tpsDataPoints.Count - 1)
                {
                    newTPSRegion.Add(new ChartDataPoint(tpsDataPoints[index + 1].X, YAxis.MinimumValue));
                    newTPSRegion.Add(new ChartDataPoint(tpsDataPoints[index + 1].X, YAxis.MaximumValue));

                    chart.Series[1].ItemsSource = newTPSRegion;

                    SetGraphInfoLabel();
                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sets every point to the marker point's Y value, then sends the flattened table to the
        /// device.
        /// </summary>
        private async void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                var tpsDataPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
                var xAdjustmentValue = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0].X;

                foreach (ChartDataPoint point in tpsDataPoints)
                {
                    if (point.X == xAdjustmentValue)
                    {
                        foreach (ChartDataPoint valueToReplace in tpsDataPoints)
                        {
                            valueToReplace.Y = point.Y;
                        }
                        break;
                    }
                }

                chart.Series[0].ItemsSource = tpsDataPoints;

                SetGraphInfoLabel();

                await WriteGraphChange();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Passes straight to the host callback without reading the chart. This is the only handler
        /// here without its own try/catch.
        /// </summary>
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        private void tuningModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var viewModel = (BaseViewModel)this.BindingContext;
                // Saves the mode in the view model, so the constructor can restore it when the
                // page is created again.
                viewModel.GraphTuningModeIndex = tuningModePicker.SelectedIndex;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void tuneMenu_Tapped(object sender, EventArgs e)
        {
            try
            {
                var viewModel = (BaseViewModel)this.BindingContext;

                // Switches the view model's options size between 0 and 175, so each tap opens or
                // closes the tune options panel.
                if (viewModel.GraphTuneOptionsSize == 0)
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
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
