using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using MyApp.Models;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Infragistics.XamarinForms.Controls.Charts;

namespace MyApp.Views.Graphs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaterTempCompGraphPage : ContentPage
    {
        double width = 0;
        double height = 0;

        private Action<string> SetActiveRealTimePageCallback;
        private Action FlashWriteCallback;
        private Action<byte[]> GraphWriteCallback;

        public WaterTempCompGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, MyApp.ViewModels.BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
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
                fuelingImage.BackgroundColor = Color.LimeGreen;
                timingImage.BackgroundColor = Color.Transparent;

                if (vm.ShowAllGraphLines)
                {
                    showHideImage.BackgroundColor = Color.LimeGreen;
                }
                else
                {
                    showHideImage.BackgroundColor = Color.Transparent;
                }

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
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) => {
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
            try
            {
                if (width > height)
                {
                    //Landscape mode
                    horizontalGridView.IsVisible = true;
                    verticalGridView.IsVisible = false;
                    rotateDeviceImage.IsAnimationPlaying = false;
                }
                else
                {
                    //Portrait mode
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
                List<ChartDataPoint> fuelChannel = new List<ChartDataPoint>();
                List<ChartDataPoint> timingChannel = new List<ChartDataPoint>();

                ((ScatterLineSeries)chart.Series[0]).ItemsSource = null;
                ((ScatterLineSeries)chart.Series[1]).ItemsSource = null;

                bool bindFuelCurve = false;
                bool bindTimingCurve = false;

                if (showHideImage.BackgroundColor != Color.Transparent)
                {
                    bindFuelCurve = true;
                    bindTimingCurve = true;
                }
                else
                {
                    if (fuelingImage.BackgroundColor == Color.LimeGreen)
                    {
                        bindFuelCurve = true;
                    }
                    else
                    {
                        bindTimingCurve = true;
                    }
                }

                int tempAxisValue = -40;

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    infoLabel.TextColor = Color.Blue;
                    title.Text = "Water Temperature Graph - Fuel Compensation %";
                    YAxis.Title = "Fuel Compensation %";
                    YAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Blue);
                    XAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Blue);
                }
                else
                {
                    infoLabel.TextColor = Color.Red;
                    title.Text = "Water Temperature Graph - Timing Compensation °";
                    YAxis.Title = "Timing Compensation °";
                    YAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Red);
                    XAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Red);
                }

                if (bindFuelCurve)
                {
                    foreach (byte point in App.SharedConnectedDevice.SetupTableData.WaterTemperatureFuelChartData)
                    {
                        fuelChannel.Add(new ChartDataPoint(tempAxisValue, Convert.ToDouble(point) - 100));
                        tempAxisValue += 10;
                    }
                }

                tempAxisValue = -40;

                if (bindTimingCurve)
                {
                    foreach (byte point in App.SharedConnectedDevice.SetupTableData.WaterTemperatureTimingChartData)
                    {
                        timingChannel.Add(new ChartDataPoint(tempAxisValue, Convert.ToDouble(point) - 100));
                        tempAxisValue += 10;
                    }
                }

                ((ScatterLineSeries)chart.Series[0]).ItemsSource = timingChannel;
                ((ScatterLineSeries)chart.Series[1]).ItemsSource = fuelChannel;

                if (((ScatterLineSeries)chart.Series[2]).ItemsSource == null)
                {
                    List<ChartDataPoint> overlayPoints = new List<ChartDataPoint>{
                        new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue,((NumericYAxis)chart.Axes[1]).MinimumValue),
                        new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue,((NumericYAxis)chart.Axes[1]).MaximumValue)
                    };

                    ((ScatterLineSeries)chart.Series[2]).ItemsSource = overlayPoints;
                }

                SetGraphInfoLabel();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

#if SEND_COMMAND_WRITE // written for a device link with SendCommandWrite, which no file of this app holds; the page writes through SendTemperatureChartCommand()
        public async Task WriteGraphChange()
        {
            int useCurve = 1;

            if (fuelingImage.BackgroundColor != Color.LimeGreen)
            {
                useCurve = 0;
            }

            if (useCurve == 1)
            {
                ScatterLineSeries timingSeries = chart.Series[0] as ScatterLineSeries;
                List<ChartDataPoint> points = timingSeries.ItemsSource as List<ChartDataPoint>;
                byte[] pointsArray = new byte[points.Count];
                int i = 0;

                foreach (ChartDataPoint point in points)
                {
                    pointsArray[i] = Convert.ToByte(point.Y + 100);
                    i++;
                }

                GraphWriteCallback(pointsArray);

                await App.SharedConnectedDevice.SendCommandWrite(10);
            }
            else
            {
                ScatterLineSeries fuelSeries = chart.Series[1] as ScatterLineSeries;
                List<ChartDataPoint> points = fuelSeries.ItemsSource as List<ChartDataPoint>;
                byte[] pointsArray = new byte[points.Count];
                int i = 0;

                foreach (ChartDataPoint point in points)
                {
                    pointsArray[i] = Convert.ToByte(point.Y + 100);
                    i++;
                }

                GraphWriteCallback(pointsArray);

                await App.SharedConnectedDevice.SendCommandWrite(12);
            }
        }
#endif

        public void SetGraphInfoLabel()
        {
            try
            {
                int useCurve = 0;

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    useCurve = 1;
                }

                ScatterLineSeries series = chart.Series[useCurve] as ScatterLineSeries;
                List<ChartDataPoint> points = series.ItemsSource as List<ChartDataPoint>;

                ScatterLineSeries adjustmentOverLay = chart.Series[2] as ScatterLineSeries;
                List<ChartDataPoint> adjustmentPoints = adjustmentOverLay.ItemsSource as List<ChartDataPoint>;

                ChartDataPoint adjustmentPoint = points.First(x => x.X >= adjustmentPoints[0].X);

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    infoLabel.Text = "Temperature: " + Math.Round(adjustmentPoint.X, 2).ToString() + " °C; Fuel Compensation: " + Math.Round(adjustmentPoint.Y).ToString() + "%";
                }
                else
                {
                    infoLabel.Text = "Temperature: " + Math.Round(adjustmentPoint.X, 2).ToString() + " °C; Timing Compensation: " + Math.Round(adjustmentPoint.Y, 2).ToString() + "°";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void tuneUp_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                int useCurve = 0;

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    useCurve = 1;
                }

                ScatterLineSeries series = chart.Series[useCurve] as ScatterLineSeries;
                List<ChartDataPoint> points = series.ItemsSource as List<ChartDataPoint>;
                ScatterLineSeries adjustmentOverLay = chart.Series[2] as ScatterLineSeries;
                List<ChartDataPoint> adjustmentPoints = adjustmentOverLay.ItemsSource as List<ChartDataPoint>;
                double adjustmentPoint = adjustmentPoints[0].X;
                double maxValue = ((NumericYAxis)chart.Axes[1]).MaximumValue;
                double vInc = 1;
                int index = tuningModePicker.SelectedIndex;

                switch (index)
                {
                    case 1: //Adjust All Curve Points
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.Y + vInc <= maxValue)
                                {
                                    point.Y = point.Y + vInc;
                                }
                                else
                                {
                                    point.Y = maxValue;
                                }
                            }

                            break;
                        }
                    case 3: //Adjust Points - to Right of current position
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.X >= adjustmentPoint)
                                {
                                    if (point.Y + vInc <= maxValue)
                                    {
                                        point.Y = point.Y + vInc;
                                    }
                                    else
                                    {
                                        point.Y = maxValue;
                                    }
                                }
                            }

                            break;
                        }
                    case 2: //Adjust Points - to Left of current position
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.X <= adjustmentPoint)
                                {
                                    if (point.Y + vInc <= maxValue)
                                    {
                                        point.Y = point.Y + vInc;
                                    }
                                    else
                                    {
                                        point.Y = maxValue;
                                    }
                                }
                            }

                            break;
                        }
                    case 0:
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.X == adjustmentPoint)
                                {
                                    if (point.Y + vInc <= maxValue)
                                    {
                                        point.Y = point.Y + vInc;
                                        break;
                                    }
                                    else
                                    {
                                        point.Y = maxValue;
                                        break;
                                    }
                                }
                            }

                            break;
                        }
                    case 4: //Copy Selected Point to All Points
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.X == adjustmentPoint)
                                {
                                    foreach (ChartDataPoint innerPoint in points)
                                    {
                                        innerPoint.Y = point.Y;
                                    }

                                    break;
                                }
                            }

                            break;
                        }
                }

                series.ItemsSource = points;
                SetGraphInfoLabel();

                await SendTemperatureChartCommand();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void tuneDown_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                int useCurve = 0;

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    useCurve = 1;
                }

                ScatterLineSeries series = chart.Series[useCurve] as ScatterLineSeries;
                List<ChartDataPoint> points = series.ItemsSource as List<ChartDataPoint>;
                ScatterLineSeries adjustmentOverLay = chart.Series[2] as ScatterLineSeries;
                List<ChartDataPoint> adjustmentPoints = adjustmentOverLay.ItemsSource as List<ChartDataPoint>;
                double adjustmentPoint = adjustmentPoints[0].X;
                double minValue = ((NumericYAxis)chart.Axes[1]).MinimumValue;
                double vInc = 1;
                int index = tuningModePicker.SelectedIndex;

                switch (index)
                {
                    case 1: //Adjust All Curve Points
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.Y - vInc >= minValue)
                                {
                                    point.Y = point.Y - vInc;
                                }
                                else
                                {
                                    point.Y = minValue;
                                }
                            }

                            break;
                        }
                    case 3: //Adjust Points - to Right of current position
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.X >= adjustmentPoint)
                                {
                                    if (point.Y - vInc >= minValue)
                                    {
                                        point.Y = point.Y - vInc;
                                    }
                                    else
                                    {
                                        point.Y = minValue;
                                    }
                                }
                            }

                            break;
                        }
                    case 2: //Adjust Points - to Left of current position
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.X <= adjustmentPoint)
                                {
                                    if (point.Y - vInc >= minValue)
                                    {
                                        point.Y = point.Y - vInc;
                                    }
                                    else
                                    {
                                        point.Y = minValue;
                                    }
                                }
                            }

                            break;
                        }
                    case 0:
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.X == adjustmentPoint)
                                {
                                    if (point.Y - vInc >= minValue)
                                    {
                                        point.Y = point.Y - vInc;
                                        break;
                                    }
                                    else
                                    {
                                        point.Y = minValue;
                                        break;
                                    }
                                }
                            }

                            break;
                        }
                    case 4: //Copy Selected Point to All Points
                        {
                            foreach (ChartDataPoint point in points)
                            {
                                if (point.X == adjustmentPoint)
                                {
                                    foreach (ChartDataPoint innerPoint in points)
                                    {
                                        innerPoint.Y = point.Y;
                                    }

                                    break;
                                }
                            }

                            break;
                        }
                }

                series.ItemsSource = points;
                SetGraphInfoLabel();

                await SendTemperatureChartCommand();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneLeft_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                int useCurve = 0;

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    useCurve = 1;
                }

                ScatterLineSeries series = chart.Series[useCurve] as ScatterLineSeries;
                List<ChartDataPoint> points = series.ItemsSource as List<ChartDataPoint>;
                ScatterLineSeries adjustmentOverLay = chart.Series[2] as ScatterLineSeries;
                List<ChartDataPoint> adjustmentPoints = adjustmentOverLay.ItemsSource as List<ChartDataPoint>;
                ChartDataPoint adjustmentPoint = points.Find(p => p.X == adjustmentPoints[0].X);
                int index = points.IndexOf(adjustmentPoint);
                List<ChartDataPoint> overlayPoints = new List<ChartDataPoint>();

                if (index >= 1)
                {
                    overlayPoints.Add(new ChartDataPoint(points[index - 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    overlayPoints.Add(new ChartDataPoint(points[index - 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));

                    ((ScatterLineSeries)chart.Series[2]).ItemsSource = overlayPoints;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuneRight_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                int useCurve = 0;

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    useCurve = 1;
                }

                ScatterLineSeries series = chart.Series[useCurve] as ScatterLineSeries;
                List<ChartDataPoint> points = series.ItemsSource as List<ChartDataPoint>;
                ScatterLineSeries adjustmentOverLay = chart.Series[2] as ScatterLineSeries;
                List<ChartDataPoint> adjustmentPoints = adjustmentOverLay.ItemsSource as List<ChartDataPoint>;
                ChartDataPoint adjustmentPoint = points.Find(p => p.X == adjustmentPoints[0].X);
                int index = points.IndexOf(adjustmentPoint);
                List<ChartDataPoint> overlayPoints = new List<ChartDataPoint>();

                if (index < points.Count - 1)
                {
                    overlayPoints.Add(new ChartDataPoint(points[index + 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
                    overlayPoints.Add(new ChartDataPoint(points[index + 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));

                    ((ScatterLineSeries)chart.Series[2]).ItemsSource = overlayPoints;
                    SetGraphInfoLabel();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void showHideImage_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                MyApp.ViewModels.BaseViewModel vm = (MyApp.ViewModels.BaseViewModel)this.BindingContext;

                if (showHideImage.BackgroundColor == Color.Transparent)
                {
                    showHideImage.BackgroundColor = Color.LimeGreen;
                    vm.ShowAllGraphLines = true;
                }
                else
                {
                    showHideImage.BackgroundColor = Color.Transparent;
                    vm.ShowAllGraphLines = false;
                }

                BindGraph();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void initialiseGraph_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                int useCurve = 0;

                if (fuelingImage.BackgroundColor == Color.LimeGreen)
                {
                    useCurve = 1;
                }

                ScatterLineSeries series = chart.Series[useCurve] as ScatterLineSeries;
                List<ChartDataPoint> points = series.ItemsSource as List<ChartDataPoint>;
                ScatterLineSeries adjustmentOverLay = chart.Series[2] as ScatterLineSeries;
                List<ChartDataPoint> adjustmentPoints = adjustmentOverLay.ItemsSource as List<ChartDataPoint>;

                double adjustmentPoint = adjustmentPoints[0].X;

                foreach (ChartDataPoint point in points)
                {
                    if (point.X == adjustmentPoint)
                    {
                        foreach (ChartDataPoint innerPoint in points)
                        {
                            innerPoint.Y = point.Y;
                        }

                        break;
                    }
                }

                series.ItemsSource = points;
                SetGraphInfoLabel();

                await SendTemperatureChartCommand();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
