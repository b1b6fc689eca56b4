/*
 * Shows a battery charge voltage graph of two compensation curves read from the connected device's
 * setup table, with fuel compensation in series 1 and timing compensation in series 0, and lets
 * the user tune the active curve. Fuel mode is active whenever fuelingImage's background is
 * LimeGreen; each handler derives the series index from that colour, and showHideImage's colour
 * decides whether the inactive curve is drawn too. Series 2 is a vertical cursor line whose X
 * picks the point that tuning and the info label act on. Tune handlers edit chart points in place,
 * refresh the label and then await SaveButton_Clicked, while WriteGraphChange turns the active
 * curve back into device bytes and hands them to the constructor's callbacks.
 */
using Infragistics.XamarinForms.Controls.Charts;
using MyApp.Helpers;
using MyApp.Models;
using MyApp.Services;
using MyApp.ViewModels;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargeVoltageGraphPage : ContentPage
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated. The constructor seeds it from Width and Height,
        /// which Xamarin.Forms reports as -1 before layout, so the first real allocation always
        /// counts as a change.
        /// </summary>
        double width, height;

        /// <summary>
        /// Called with "ChartsPage" when this page disappears.
        /// </summary>
        private Action<string> SetActiveRealTimePageCallback;
        /// <summary>
        /// Invoked by WriteGraphChange with no arguments, after GraphWriteCallback has received the
        /// encoded bytes.
        /// </summary>
        private Action FlashWriteCallback;
        /// <summary>
        /// Receives the 30-byte encoding of the active curve from WriteGraphChange.
        /// </summary>
        private Action<byte[]> GraphWriteCallback;

        public ChargeVoltageGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback,
            MyApp.ViewModels.BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
            // Any failure while building the page is reported to App Center rather than thrown, so
            // the page can open only partly set up.
            try
            {
                InitializeComponent();
                BindingContext = vm;
                SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
                FlashWriteCallback = flashWriteCallback;
                GraphWriteCallback = graphWriteCallback;
                width = Width;
                height = Height;
                // Fuel is the starting mode; this colour is what every handler checks to choose
                // series 1 over series 0.
                fuelingImage.BackgroundColor = Color.LimeGreen;
                timingImage.BackgroundColor = Color.Transparent;
                // The show-all flag is kept on the view model, so each new page instance starts
                // with the last choice.
                if (vm.ShowAllGraphLines)
                {
                    showHideImage.BackgroundColor = Color.LimeGreen;
                }
                else
                {
                    showHideImage.BackgroundColor = Color.Transparent;
                }
                // The picker index selects the tune mode used by tuneUp_Tapped and
                // tuneDown_Tapped: 0 one point, 1 all points, 2 cursor and left, 3 cursor and
                // right, 4 flat.
                tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;
                // BindGraph reads the image colours to decide which curves to load, so it must run
                // after they are set.
                BindGraph();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // A "ReloadPage" message makes the graph re-read the device's setup table; the
                // subscription lasts only while the page is shown.
                MessagingCenter.Subscribe<Object, Object>(this, "ReloadPage", (sender, args) =>
                {
                    // The message may arrive off the UI thread and BindGraph touches views, so the
                    // rebuild is posted to the main thread.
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
                // Tells the owner which real-time page is active once this one goes away.
                SetActiveRealTimePageCallback("ChartsPage");
                // Mirrors the subscription in OnAppearing so a hidden page does not rebuild on
                // reload messages.
                MessagingCenter.Unsubscribe<Object, Object>(this, "ReloadPage");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // Xamarin.Forms can call this several times with the same size; only a real change
                // re-runs the layout switch.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                // Landscape (width greater than height) shows the horizontal grid. Portrait,
                // including a square size, shows the vertical grid and plays the rotate-device
                // animation.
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void BindGraph()
        {
            try
            {
                // points collects the fuel curve for series 1 and ap the timing curve for series
                // 0.
                List<ChartDataPoint> points = new List<ChartDataPoint>();
                List<ChartDataPoint> ap = new List<ChartDataPoint>();
                (chart.Series[0] as ScatterLineSeries).ItemsSource = null;
                (chart.Series[1] as ScatterLineSeries).ItemsSource = null;

                // With show-all on, both curves are loaded; otherwise only the active one is, and
                // the other series gets an empty list. Either way the active curve is always
                // filled.
                bool showFuel = false;
                bool showTiming = false;
                if (showHideImage.BackgroundColor != Color.Transparent)
                {
                    showFuel = true;
                    showTiming = true;
                }
                else
                {
                    if (fuelingImage.BackgroundColor == Color.LimeGreen)
                    {
                        showFuel = true;
                    }
                    else
                    {
                        showTiming = true;
                    }
                }

                // Titles and colours follow the active mode only: blue for fuel, red for timing.
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    infoLabel.TextColor = Color.Blue;
                    title.Text = "Charge Voltage Graph - Fuel Compensation %";
                    YAxis.Title = "Fuel Compensation %";
                    YAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Blue);
                    XAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Blue);
                }
                else
                {
                    infoLabel.TextColor = Color.Red;
                    title.Text = "Charge Voltage Graph - Timing Compensation °";
                    YAxis.Title = "Timing Compensation °";
                    YAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Red);
                    XAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Red);
                }

                // X is battery volts: the first table byte plots at 6.5 V and each next byte 0.5 V
                // higher, so the fourth byte sits at 8.0 V.
                double xPlot = 6.5;
                if (showFuel)
                {
                    foreach (byte v in App.SharedConnectedDevice.SetupTableData.ChargeVoltageFuelCompesationChartData)
                    {
                        // Each byte stores compensation offset by 100, so a byte of 95 plots as -5
                        // and 100 as 0; WriteGraphChange adds the 100 back.
                        points.Add(new ChartDataPoint(xPlot, Convert.ToDouble(v) - 100));
                        xPlot += 0.5;
                    }
                }

                if (showTiming)
                {
                    // Reset so the timing curve uses the same volt scale as the fuel curve.
                    xPlot = 6.5;
                    foreach (byte v in App.SharedConnectedDevice.SetupTableData.ChargeVoltageTimingCompesationChartData)
                    {
                        ap.Add(new ChartDataPoint(xPlot, (Convert.ToDouble(v) - 100)));
                        xPlot += 0.5;
                    }
                }

                (chart.Series[0] as ScatterLineSeries).ItemsSource = ap;
                (chart.Series[1] as ScatterLineSeries).ItemsSource = points;

                // The cursor line is created only once, at the X axis minimum and spanning the
                // full Y range; later rebinds keep it where the user moved it.
                if ((chart.Series[2] as ScatterLineSeries).ItemsSource == null)
                {
                    List<ChartDataPoint> adjustmentPoints = new List<ChartDataPoint>
                    {
                        new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue, ((NumericYAxis)chart.Axes[1]).MinimumValue),
                        new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue, ((NumericYAxis)chart.Axes[1]).MaximumValue)
                    };
                    (chart.Series[2] as ScatterLineSeries).ItemsSource = adjustmentPoints;

                }

                // Runs last because it reads both the new series and the cursor.
                SetGraphInfoLabel();

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Encodes the active curve for the device. It has no try block, so failures reach the
        /// caller.
        /// </summary>
        async public Task WriteGraphChange()
        {
            int index = 0;
            if (fuelingImage.BackgroundColor == Color.LimeGreen)
            {
                index = 1;
            }
            // Works on a copy of the active series' list.
            List<ChartDataPoint> collection = new List<ChartDataPoint>((chart.Series[index] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>);
            // Fixed 30-byte buffer: slots past the last point stay 0, and the loop assumes the
            // curve has at most 30 points.
            byte[] x = new byte[30];
            for (int i = 0; i < collection.Count; i++)
            {
                // Reverses the -100 offset, so a Y of -5 becomes 95. Convert.ToByte rounds a
                // fractional value and throws OverflowException if Y + 100 falls outside 0 to 255.
                x[i] = Convert.ToByte(collection[i].Y + 100);
            }
            // Bytes are handed over first, then the flash callback runs.
            GraphWriteCallback(x);
            FlashWriteCallback();
        }

        /// <summary>
        /// Shows volts and compensation for the first active-curve point at or to the right of the
        /// cursor, so a cursor at an axis minimum below 6.5 reports the 6.5 V point. If no point
        /// qualifies, First throws, the error is tracked and the label keeps its old text.
        /// </summary>
        public void SetGraphInfoLabel()
        {
            try
            {
                int index = 0;
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    index = 1;
                }
                List<ChartDataPoint> collection = (chart.Series[index] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>;
                List<ChartDataPoint> adjustmentPoints = (chart.Series[2] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>;

                ChartDataPoint point = collection.First(x => x.X >= adjustmentPoints[0].X);
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    // Volts are rounded to one decimal and compensation to a whole number, so X
                    // 7.5 and Y -3.2 read as 7.5 V and -3%.
                    infoLabel.Text = "Battery Volts: " + Math.Round(point.X, 1).ToString() + "; Fuel Compensation: " + Math.Round(point.Y).ToString() + "%";
                }
                else
                {
                    infoLabel.Text = "Battery Volts: " + Math.Round(point.X, 1).ToString() + "; Timing Compensation: " + Math.Round(point.Y).ToString() + "°";
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

        }

        /// <summary>
        /// Raises the active curve by 1 per tap in the picker's mode, capping each changed point at
        /// the Y axis maximum, then refreshes the label and awaits SaveButton_Clicked.
        /// </summary>
        async private void tuneUp_Tapped(object sender, EventArgs e)
        {
            try
            {
                int index = 0;
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    index = 1;
                }
                // Points are changed in place. ChartDataPoint is a reference type, since its Y is
                // set through a foreach variable.
                List<ChartDataPoint> points = ((chart.Series[index] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>);
                double adjustmentXPosition = ((chart.Series[2] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>)[0].X;
                // Cap for every mode: a point at max - 0.5 goes to max, not max + 0.5.
                double yMaxVal = ((NumericYAxis)chart.Axes[1]).MaximumValue;

                double incrementVal = 1;
                int tuneMode = tuningModePicker.SelectedIndex;
                switch (tuneMode)
                {
                    case 1: // all values
                        foreach (ChartDataPoint p in points)
                        {
                            if (p.Y + incrementVal <= yMaxVal)
                            {
                                p.Y += incrementVal;
                            }
                            else
                            {
                                p.Y = yMaxVal;
                            }
                        }
                        break;

                    case 2: // upthru all to left
                        foreach (ChartDataPoint p in points)
                        {
                            // Inclusive: the cursor point itself is raised along with every point
                            // to its left.
                            if (p.X <= adjustmentXPosition)
                            {
                                if (p.Y + incrementVal <= yMaxVal)
                                {
                                    p.Y += incrementVal;
                                }
                                else
                                {
                                    p.Y = yMaxVal;
                                }
                            }
                        }
                        break;

                    case 3: // upthru all to right
                        foreach (ChartDataPoint p in points)
                        {
                            // Inclusive: the cursor point and every point to its right.
                            if (p.X >= adjustmentXPosition)
                            {
                                if (p.Y + incrementVal <= yMaxVal)
                                {
                                    p.Y += incrementVal;
                                }
                                else
                                {
                                    p.Y = yMaxVal;
                                }
                            }
                        }
                        break;
                    case 0: // tune up step
                        foreach (ChartDataPoint p in points)
                        {
                            // Exact double match on X. The left and right handlers copy the cursor
                            // X from a point, so it matches after any move; the initial cursor at
                            // the axis minimum may match none, and then this mode changes nothing.
                            if (p.X == adjustmentXPosition)
                            {
                                if (p.Y + incrementVal <= yMaxVal)
                                {
                                    p.Y += incrementVal;
                                }
                                else
                                {
                                    p.Y = yMaxVal;
                                }
                                // Stops at the first match, so only one point changes.
                                break;
                            }
                        }
                        break;
                    case 4: // tune flat
                        foreach (ChartDataPoint i in points)
                        {
                            // Flat ignores the increment: every point takes the cursor point's
                            // current Y unchanged, so up and down do the same thing in this mode.
                            if (i.X == adjustmentXPosition)
                            {
                                foreach (ChartDataPoint j in points)
                                {
                                    j.Y = i.Y;
                                }
                                break;
                            }
                        }
                        break;
                }
                (chart.Series[index] as ScatterLineSeries).ItemsSource = points;
                // The label is updated before the awaited save, so it shows the edit even if the
                // save throws.
                SetGraphInfoLabel();
                await SaveButton_Clicked();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Mirror of tuneUp_Tapped: lowers the active curve by 1 per tap in the picker's mode and
        /// floors each changed point at the Y axis minimum.
        /// </summary>
        async private void tuneDown_Tapped(object sender, EventArgs e)
        {
            try
            {
                int index = 0;
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    index = 1;
                }
                List<ChartDataPoint> points = ((chart.Series[index] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>);
                double adjustmentXPosition = ((chart.Series[2] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>)[0].X;
                // Floor for every mode: a point at min + 0.5 goes to min.
                double yMinVal = ((NumericYAxis)chart.Axes[1]).MinimumValue;

                double incrementVal = 1;
                int tuneMode = tuningModePicker.SelectedIndex;
                switch (tuneMode)
                {
                    case 1: // all values
                        foreach (ChartDataPoint p in points)
                        {
                            if (p.Y - incrementVal >= yMinVal)
                            {
                                p.Y -= incrementVal;
                            }
                            else
                            {
                                p.Y = yMinVal;
                            }
                        }
                        break;

                    case 2: // thru all to left
                        foreach (ChartDataPoint p in points)
                        {
                            // Inclusive of the cursor point, as in tuneUp_Tapped.
                            if (p.X <= adjustmentXPosition)
                            {
                                if (p.Y - incrementVal >= yMinVal)
                                {
                                    p.Y -= incrementVal;
                                }
                                else
                                {
                                    p.Y = yMinVal;
                                }
                            }
                        }
                        break;

                    case 3: // thru all to right
                        foreach (ChartDataPoint p in points)
                        {
                            if (p.X >= adjustmentXPosition)
                            {
                                if (p.Y - incrementVal >= yMinVal)
                                {
                                    p.Y -= incrementVal;
                                }
                                else
                                {
                                    p.Y = yMinVal;
                                }
                            }
                        }
                        break;
                    case 0: // single value
                        foreach (ChartDataPoint p in points)
                        {
                            // Only the point whose X equals the cursor X exactly is lowered; with
                            // no match nothing changes.
                            if (p.X == adjustmentXPosition)
                            {
                                if (p.Y - incrementVal >= yMinVal)
                                {
                                    p.Y -= incrementVal;
                                }
                                else
                                {
                                    p.Y = yMinVal;
                                }
                                break;
                            }
                        }
                        break;
                    case 4: // tune flat
                        foreach (ChartDataPoint i in points)
                        {
                            if (i.X == adjustmentXPosition)
                            {
                                foreach (ChartDataPoint j in points)
                                {
                                    j.Y = i.Y;
                                }
                                break;
                            }
                        }
                        break;
                }
                (chart.Series[index] as ScatterLineSeries).ItemsSource = points;
                SetGraphInfoLabel();
                // Any exception from the save is caught and tracked below.
                await SaveButton_Clicked();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Moves the cursor to the previous point of the active curve, replacing it with a new
        /// two-point vertical line over the full Y range.
        /// </summary>
        private void tuneLeft_Tapped(object sender, EventArgs e)
        {           
            try
            {
                int index = 0;
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    index = 1;
                }
                List<ChartDataPoint> ap = new List<ChartDataPoint>();
                List<ChartDataPoint> collection = (chart.Series[index] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>;
                List<ChartDataPoint> adjustmentPoints = (chart.Series[2] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>;

                // Find uses exact X equality; with no match it returns null and IndexOf gives -1.
                ChartDataPoint point = collection.Find(p => p.X == adjustmentPoints[0].X);
                int pos = collection.IndexOf(point);

                // pos 0 or -1 leaves the cursor in place, so the cursor stops at the first point.
                if (pos >= 1)
                {
                    ap.Add(new ChartDataPoint(collection[pos - 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    ap.Add(new ChartDataPoint(collection[pos - 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));
                    (chart.Series[2] as ScatterLineSeries).ItemsSource = ap;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Moves the cursor to the next point of the active curve in the same way as
        /// tuneLeft_Tapped.
        /// </summary>
        private void tuneRight_Tapped(object sender, EventArgs e)
        {
            try
            {
                int index = 0;
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    index = 1;
                }
                List<ChartDataPoint> ap = new List<ChartDataPoint>();
                List<ChartDataPoint> collection = (chart.Series[index] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>;
                List<ChartDataPoint> adjustmentPoints = (chart.Series[2] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>;

                ChartDataPoint point = collection.Find(p => p.X == adjustmentPoints[0].X);
                int pos = collection.IndexOf(point);

                // With pos -1 (no match, such as the initial cursor at the axis minimum) this
                // moves the cursor onto the first point. At the last point the cursor stays put,
                // and an empty curve gives -1 < -1, so nothing happens.
                if (pos < collection.Count - 1)
                {
                    ap.Add(new ChartDataPoint(collection[pos + 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    ap.Add(new ChartDataPoint(collection[pos + 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));
                    (chart.Series[2] as ScatterLineSeries).ItemsSource = ap;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Toggles show-all, stores the flag on the view model and rebuilds the graph so the
        /// inactive curve appears or disappears. The tunable curve stays the same.
        /// </summary>
        private void showHideImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                BaseViewModel viewModel = (BaseViewModel)BindingContext;
                if (showHideImage.BackgroundColor == Color.Transparent)
                {
                    showHideImage.BackgroundColor = Color.LimeGreen;
                    viewModel.ShowAllGraphLines = true;
                }
                else
                {
                    showHideImage.BackgroundColor = Color.Transparent;
                    viewModel.ShowAllGraphLines = false;
                }
                BindGraph();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sets every point of the active curve to the Y at the cursor, as tune mode 4 does but
        /// whatever the picker says, then refreshes the label and saves.
        /// </summary>
        async private void initialiseGraph_Tapped(object sender, EventArgs e)
        {
            try
            {
                // get index of current series
                int index = 0;
                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    index = 1;
                }
                // get current series collection
                List<ChartDataPoint> collection = (chart.Series[index] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>;
                // get current x position of adjustment line
                double adjustmentXPosition = ((chart.Series[2] as ScatterLineSeries).ItemsSource as List<ChartDataPoint>)[0].X;
                // find y-axis value at x position of point
                foreach (ChartDataPoint p in collection)
                {
                    // If the cursor X matches no point, nothing changes, but the label refresh and
                    // save still run.
                    if (p.X == adjustmentXPosition)
                    {
                        foreach (ChartDataPoint p1 in collection)
                        {
                            p1.Y = p.Y;
                        }
                        break;
                    }
                }
                (chart.Series[index] as ScatterLineSeries).ItemsSource = collection;
                SetGraphInfoLabel();
                await SaveButton_Clicked();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
