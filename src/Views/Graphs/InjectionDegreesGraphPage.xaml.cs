using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MyApp;
using Infragistics.XamarinForms.Controls.Charts;
using System.Collections.Generic;
using MyApp.Models;
using MyApp.ViewModels;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using System.Runtime.CompilerServices;

namespace MyApp.Views.Graphs
{
    public partial class InjectionDegreesGraphPage : ContentPage
    {
		double width, height;
		Action<string> SetActiveRealTimePageCallback;
		Action FlashWriteCallback;
		Action<byte[]> GraphWriteCallback;

		public InjectionDegreesGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, BaseViewModel vm, Action<string> setActiveRealTimePageCallback)
        {
			try
			{
				InitializeComponent();

				this.BindingContext = vm;

				SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
				FlashWriteCallback = flashWriteCallback;
				GraphWriteCallback = graphWriteCallback;

				width = Width;
				height = Height;


				injectionDegreesPrimaryImage.BackgroundColor = Color.LimeGreen;
				injectionDegreesSecondaryImage.BackgroundColor = Color.Transparent;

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
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                	Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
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
				List<ChartDataPoint> chartDataPoints = new List<ChartDataPoint>();
				List<ChartDataPoint> chartDataPoints2 = new List<ChartDataPoint>();

				chart.Series[0].ItemsSource = null;
				chart.Series[1].ItemsSource = null;

				bool isShowingPrimaryTable = false;
				bool isShowingSecondaryTable = false;
				if (showHideImage.BackgroundColor != Color.Transparent)
				{
					isShowingPrimaryTable = true;
					isShowingSecondaryTable = true;
				}
				else if (injectionDegreesPrimaryImage.BackgroundColor == Color.LimeGreen)
				{
					isShowingPrimaryTable = true;
				}
				else
				{
					isShowingSecondaryTable = true;
				}

				if (injectionDegreesPrimaryImage.BackgroundColor == Color.LimeGreen)
				{
					infoLabel.TextColor = Color.Blue;
					title.Text = "Injection Degrees (Primary) BTDC – RPM";
					YAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Blue);
					XAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Blue);
				}
				else
				{
					infoLabel.TextColor = Color.Red;
					title.Text = "Injection Degrees (Secondary) BTDC – RPM";
					YAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Red);
					XAxis.TitleTextColor = new Infragistics.XamarinForms.SolidColorBrush(Color.Red);
				}
					

				int count = 0;
				if (isShowingPrimaryTable)
				{
					foreach (var ms in App.SharedConnectedDevice.SetupTableData.InjectionDegreesPrimaryChartData)
					{
						if ((count * 10) <= App.SharedConnectedDevice.SetupTableData.RPMRange)
						{
							var ySource = Convert.ToDouble(ms) * 10;
							if (ySource > ((NumericYAxis)chart.Axes[1]).MaximumValue)
							{
								ySource = ((NumericYAxis)chart.Axes[1]).MaximumValue;
							}

							chartDataPoints.Add(new ChartDataPoint(Convert.ToDouble(count * 10), ySource));
							count++;
						}
					}
				}
				count = 0;
				if (isShowingSecondaryTable)
				{
					foreach (var ms in App.SharedConnectedDevice.SetupTableData.InjectionDegreesSecondaryChartData)
					{
						if ((count * 10) <= App.SharedConnectedDevice.SetupTableData.RPMRange)
						{
							var ySource = Convert.ToDouble(ms) * 10;
							if (ySource > ((NumericYAxis)chart.Axes[1]).MaximumValue)
							{
								ySource = ((NumericYAxis)chart.Axes[1]).MaximumValue;
							}

							chartDataPoints2.Add(new ChartDataPoint(Convert.ToDouble(count * 10), ySource));
							count++;
						}
					}
				}

				chart.Series[0].ItemsSource = chartDataPoints;
				chart.Series[1].ItemsSource = chartDataPoints2;

				if (chart.Series[2].ItemsSource == null)
				{
					var adjustmentPoints = new List<ChartDataPoint>()
					{
						new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue, ((NumericYAxis)chart.Axes[1]).MinimumValue),
						new ChartDataPoint(((NumericXAxis)chart.Axes[0]).MinimumValue, ((NumericYAxis)chart.Axes[1]).MaximumValue)
					};
					chart.Series[2].ItemsSource = adjustmentPoints;
				}

				SetGraphInfoLabel();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

#if DATASTORE_MANAGER // written for a DataStoreManager that no file of this app holds; the page writes through Update()
		public Task WriteGraphChange()
        {
			try
			{
				if (App.SharedConnectedDevice.DataStore is MyApp.Device.Nexus25Pin.DataStoreManager)
				{
					FlashWriteCallback();
					

					if (App.SharedConnectedDevice.DataStore.RealTimeGraphShiftLightsData != null)
					{
						switch (SetInjectionDegreesSelection())
						{
							case "InjectionDegreesPrimary":
								App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegreesPrimary"] = (byte[])App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegrees"].Clone();
								App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegreesSecondary"] = (byte[])App.SharedConnectedDevice.DataStore.BaseGraphData["InjectionDegreesSecondary"].Clone();
								break;
							case "InjectionDegreesSecondary":
								App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegreesSecondary"] = (byte[])App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegrees"].Clone();
								App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegreesPrimary"] = (byte[])App.SharedConnectedDevice.DataStore.BaseGraphData["InjectionDegreesPrimary"].Clone();
								break;
							case "InjectionDegreesBoth":
								App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegreesPrimary"] = (byte[])App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegrees"].Clone();
								App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegreesSecondary"] = (byte[])App.SharedConnectedDevice.DataStore.RealTimeGraphData["InjectionDegrees"].Clone();
								break;
						}

						GraphWriteCallback(App.SharedConnectedDevice.DataStore.RealTimeGraphShiftLightsData);
                    }

					App.SharedConnectedDevice.DataStore.AcceptChanges(SetInjectionDegreesSelection());
				}

				return Task.CompletedTask;
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				return Task.CompletedTask;
			}
		}
#endif

		public void SetGraphInfoLabel()
		{
			try
			{
				var seriesIndex = 0;
				if (injectionDegreesSecondaryImage.BackgroundColor == Color.LimeGreen)
				{
					seriesIndex = 1;
				}

				List<ChartDataPoint> chartDataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;
				var adjustmentPoints = (List<ChartDataPoint>)chart.Series[2].ItemsSource;

				ChartDataPoint verticalCrosshair = chartDataPoints.First(x => x.X >= adjustmentPoints[0].X);

				infoLabel.Text = "RPM: " + Math.Round(verticalCrosshair.X) + "; BTDC: " + Math.Round(verticalCrosshair.Y , 2) + "°";
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		async void tuneUp_Tapped(object sender, EventArgs e)
		{
			try
			{
				var seriesIndex = 0;
				if (injectionDegreesSecondaryImage.BackgroundColor == Color.LimeGreen)
				{
					seriesIndex = 1;
				}

				List<ChartDataPoint> chartDataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;

				var verticalCrosshair = ((List<ChartDataPoint>)chart.Series[2].ItemsSource)[0].X;

				var maxValue = ((NumericYAxis)chart.Axes[1]).MaximumValue;

				var newValue = 1;

				var tuningIndex = tuningModePicker.SelectedIndex;
				switch (tuningIndex)
				{
					case 1:
						foreach (var cdp in chartDataPoints)
						{
							if ((cdp.Y + newValue) <= maxValue)
							{
								cdp.Y = cdp.Y + newValue;
							}
							else
							{
								cdp.Y = maxValue;
							}
						}
						break;
					case 3:
						foreach (var cdp in chartDataPoints)
						{
							if (cdp.X >= verticalCrosshair)
							{
								if ((cdp.Y + newValue) <= maxValue)
								{
									cdp.Y = cdp.Y + newValue;
								}
								else
								{
									cdp.Y = maxValue;
								}
							}
						}
						break;
					case 2:
						foreach (var cdp in chartDataPoints)
						{
							if (cdp.X <= verticalCrosshair)
							{
								if ((cdp.Y + newValue) <= maxValue)
								{
									cdp.Y = cdp.Y + newValue;
								}
								else
								{
									cdp.Y = maxValue;
								}
							}
						}
						break;
					case 0:
						foreach (var cdp in chartDataPoints)
						{
							if (cdp.X == verticalCrosshair)
							{
								if ((cdp.Y + newValue) <= maxValue)
								{
									cdp.Y = cdp.Y + newValue;
								}
								else
								{
									cdp.Y = maxValue;
								}
								break;
							}
						}
						break;
					case 4:
						foreach (var cdp in chartDataPoints)
						{
							if (cdp.X == verticalCrosshair)
							{
								foreach (var cdp2 in chartDataPoints)
								{
									cdp2.Y = cdp.Y;
								}
								break;
							}
						}
						break;
				}

				chart.Series[seriesIndex].ItemsSource = chartDataPoints;

				SetGraphInfoLabel();

				await Update();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		async void tuneDown_Tapped(object sender, EventArgs e)
		{
			try
			{
				var seriesIndex = 0;
				if (injectionDegreesSecondaryImage.BackgroundColor == Color.LimeGreen)
				{
					seriesIndex = 1;
				}

				List<ChartDataPoint> chartDataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;

				var verticalCrosshair = ((List<ChartDataPoint>)chart.Series[2].ItemsSource)[0].X;

				var minValue = ((NumericYAxis)chart.Axes[1]).MinimumValue;

				var newValue = 1;

				var tuningIndex = tuningModePicker.SelectedIndex;
				switch (tuningIndex)
				{
					case 1:
						foreach (var cdp in chartDataPoints)
						{
							if ((cdp.Y - newValue) >= minValue)
							{
								cdp.Y = cdp.Y - newValue;
							}
							else
							{
								cdp.Y = minValue;
							}
						}
						break;
					case 3:
						foreach (var cdp in chartDataPoints)
						{
							if (cdp.X >= verticalCrosshair)
							{
								if ((cdp.Y - newValue) >= minValue)
								{
									cdp.Y = cdp.Y - newValue;
								}
								else
								{
									cdp.Y = minValue;
								}
							}
						}
						break;
					case 2:
						foreach (var cdp in chartDataPoints)
						{
							if (cdp.X <= verticalCrosshair)
							{
								if ((cdp.Y - newValue) >= minValue)
								{
									cdp.Y = cdp.Y - newValue;
								}
								else
								{
									cdp.Y = minValue;
								}
							}
						}
						break;
					case 0:
						foreach (var cdp in chartDataPoints)
						{
							if (cdp.X == verticalCrosshair)
							{
								if ((cdp.Y - newValue) >= minValue)
								{
									cdp.Y = cdp.Y - newValue;
								}
								else
								{
									cdp.Y = minValue;
								}
								break;
							}
						}
						break;
					case 4:
						foreach (var cdp in chartDataPoints)
						{
							if (cdp.X == verticalCrosshair)
							{
								foreach (var cdp2 in chartDataPoints)
								{
									cdp2.Y = cdp.Y;
								}
								break;
							}
						}
						break;
				}

				chart.Series[seriesIndex].ItemsSource = chartDataPoints;

				SetGraphInfoLabel();
					
				await Update();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		void tuneLeft_Tapped(object sender, EventArgs e)
		{
			try
			{
				var seriesIndex = 0;
				if (injectionDegreesSecondaryImage.BackgroundColor == Color.LimeGreen)
				{
					seriesIndex = 1;
				}

				List<ChartDataPoint> newLine = new List<ChartDataPoint>();

				List<ChartDataPoint> chartDataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;
				List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[2].ItemsSource;

				//Get cursor index
				ChartDataPoint localValue = chartDataPoints.Find(p => p.X == adjustmentPoints[0].X);
				int valIndex = chartDataPoints.IndexOf(localValue);

				if (valIndex >= 1)
				{
					newLine.Add(new ChartDataPoint(chartDataPoints[valIndex - 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
					newLine.Add(new ChartDataPoint(chartDataPoints[valIndex - 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));

					chart.Series[2].ItemsSource = newLine;

					SetGraphInfoLabel();
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		void tuneRight_Tapped(object sender, EventArgs e)
		{
			try
			{
				var seriesIndex = 0;
				if (injectionDegreesSecondaryImage.BackgroundColor == Color.LimeGreen)
				{
					seriesIndex = 1;
				}

				List<ChartDataPoint> newLine = new List<ChartDataPoint>();

				List<ChartDataPoint> chartDataPoints = (List<ChartDataPoint>)chart.Series[seriesIndex].ItemsSource;
				List<ChartDataPoint> adjustmentPoints = (List<ChartDataPoint>)chart.Series[2].ItemsSource;

				//Get cursor index
				ChartDataPoint rightValue = chartDataPoints.Find(p => p.X == adjustmentPoints[0].X);
				int valIndex = chartDataPoints.IndexOf(rightValue);

				if (valIndex + 1 < chartDataPoints.Count)
				{
					newLine.Add(new ChartDataPoint(chartDataPoints[valIndex + 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
					newLine.Add(new ChartDataPoint(chartDataPoints[valIndex + 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));

					chart.Series[2].ItemsSource = newLine;

					SetGraphInfoLabel();
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		void showHideImage_Tapped(object sender, EventArgs e)
		{
			try
			{
				var vm = (BaseViewModel)this.BindingContext;

				if (showHideImage.BackgroundColor == Color.Transparent)
                {
					showHideImage.BackgroundColor = Color.LimeGreen;
					((BaseViewModel)this.BindingContext).ShowAllGraphLines = true;
				}
                else
                {
					showHideImage.BackgroundColor = Color.Transparent;
					((BaseViewModel)this.BindingContext).ShowAllGraphLines = false;
				}

				BindGraph();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
	}
}
