/*
 * Shows the connected device's fuel pressure correction table as a chart and lets the user edit it
 * point by point, sending each edit back through a callback. BindGraph reads
 * FuelPressureCorrectionChartData from App.SharedConnectedDevice.SetupTableData into series 0,
 * shifting each byte down by 100, and keeps series 1 as a two-point vertical cursor line. The tune
 * handlers move that cursor or change the curve points in place, refresh the info label, and then
 * call WriteGraphChange. WriteGraphChange shifts the values back up by 100, stores them as the
 * device table and passes a framed byte array to the graph write callback. While the page is
 * visible, a "ReloadPage" message rebinds the chart, and size changes switch between the landscape
 * and portrait views.
 */
using System;
using System.Threading.Tasks;
using MyApp.Models;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using Infragistics.XamarinForms.Controls.Charts;
using System.Linq;

namespace MyApp.Views.Graphs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FuelPressureGraphPage : ContentPage
	{
		/// <summary>
		/// Last allocated size, kept so OnSizeAllocated redoes the layout only when the size really
		/// changes.
		/// </summary>
		double width;
		double height;
		/// <summary>
		/// Supplied by the page's creator; the page only invokes these and never replaces them.
		/// </summary>
		Action<String> SetActiveRealTimePageCallback;
		Action FlashWriteCallback;
		Action<byte[]> GraphWriteCallback;

		public FuelPressureGraphPage(Action flashWriteCallback, Action<byte[]> graphWriteCallback, ViewModels.BaseViewModel vm, Action<String> setActiveRealTimePageCallback)
		{
			try
			{
				InitializeComponent();
				
				// BindingContext is set before the picker index is restored, because later
				// handlers cast it to BaseViewModel.
				BindingContext = vm;
				SetActiveRealTimePageCallback = setActiveRealTimePageCallback;
				FlashWriteCallback = flashWriteCallback;
				GraphWriteCallback = graphWriteCallback;
				width = this.Width;
				height = this.Height;

				tuningModePicker.SelectedIndex = vm.GraphTuningModeIndex;

				BindGraph();
			}
			catch(Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				// The subscription lives only between OnAppearing and OnDisappearing, so a hidden
				// page does not rebind. The rebind is queued on the main thread whichever thread
				// sends the message.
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
				// Leaving the page reports "ChartsPage" as the active real-time page and drops the
				// reload subscription.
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
			base.OnSizeAllocated(width, height);
			// Without this guard, repeated allocations of the same size would toggle the views and
			// animation again.
			if (this.width != width || this.height != height)
			{
				this.width = width;
				this.height = height;
				UpdateLayout();
			}
		}

		void UpdateLayout()
		{
			try
			{
				// A square size counts as portrait. Landscape shows the chart grid, while portrait
				// shows the other grid and plays the rotate-device animation.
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
				var xAxis = (NumericXAxis)chart.Axes[0];
				// For example, a FuelSensorValue of 100 gives an axis maximum of 10.0 bar, with
				// ticks every 0.2.
				xAxis.MaximumValue = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelSensorValue) / 10;
				xAxis.Interval = 0.2;

				var dataPoints = new List<ChartDataPoint>();
				// Points are spaced by the maximum divided by the entry count, so the last point
				// falls one step short of the maximum. For example, 10.0 / 30 places the points at
				// 0, 0.333 and so on up to 9.667. A stored byte of 120 plots as +20 %, and 100
				// plots as 0 %.
				var x_increment = xAxis.MaximumValue / App.SharedConnectedDevice.SetupTableData.FuelPressureCorrectionChartData.Length;

				for (int i = 0; i < App.SharedConnectedDevice.SetupTableData.FuelPressureCorrectionChartData.Length; i++)
				{
					dataPoints.Add(new ChartDataPoint(i * x_increment, App.SharedConnectedDevice.SetupTableData.FuelPressureCorrectionChartData[i] - 100));
				}

				chart.Series[0].ItemsSource = dataPoints;

				// The cursor is created only on the first bind, at X = 0 and spanning the full Y
				// axis, so a reload keeps the position the user chose.
				if (chart.Series[1].ItemsSource == null)
				{
					var realtimeData = new List<ChartDataPoint>() { new ChartDataPoint(0, ((NumericYAxis)chart.Axes[1]).MinimumValue), new ChartDataPoint(0, ((NumericYAxis)chart.Axes[1]).MaximumValue) };
					chart.Series[1].ItemsSource = realtimeData;
				}

				SetGraphInfoLabel();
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
				// The table is replaced by a fresh 30-byte array, so series 0 may hold at most 30
				// points. Otherwise the indexing throws and nothing is sent.
				App.SharedConnectedDevice.SetupTableData.FuelPressureCorrectionChartData = new byte[30];

				int counter = 0;
				foreach (ChartDataPoint dataPoint in (List<ChartDataPoint>)chart.Series[0].ItemsSource)
				{
					// Convert.ToByte rounds Y + 100 to the nearest integer and throws
					// OverflowException outside 0–255. That ends the method in the catch before
					// any write.
					App.SharedConnectedDevice.SetupTableData.FuelPressureCorrectionChartData[counter] = Convert.ToByte(dataPoint.Y + 100);
					counter++;
				}

				// Frame layout: a leading byte 200 followed by the 30 table bytes, 31 bytes in
				// all.
				byte[] dataOut = new byte[31];
				dataOut[0] = Convert.ToByte(200);
				counter = 1;
				foreach (byte dataAddition in App.SharedConnectedDevice.SetupTableData.FuelPressureCorrectionChartData)
				{
					dataOut[counter] = dataAddition;
					counter++;
				}

				if(dataOut.Length > 1)
					GraphWriteCallback(dataOut);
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
				var dataPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
				var adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;
				// The label describes the first curve point at or past the cursor X. If there is
				// none, First throws and the label keeps its old text. For example, X 3.333 and Y
				// 12.6 display as "3.33 Bar" and "13%".
				ChartDataPoint point = dataPoints.First(x => x.X >= adjustmentPoints[0].X);

				infoLabel.Text = "Fuel Pressure: " + Math.Round(point.X, 2).ToString() + " Bar; Fuel Compensation: " + Math.Round(point.Y).ToString() + "%";
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// The picker index chooses the scope: 0 is the cursor point only, 1 is every point, 2 is
		/// points at or left of the cursor, 3 is points at or right of it, and 4 copies the cursor
		/// point's Y to all points. Each raise is 1 and is clamped to the Y axis maximum, so with a
		/// maximum of 50, a Y of 49.5 becomes 50.
		/// </summary>
		async void tuneUp_Tapped(object sender, EventArgs e)
		{
			try
			{
				var dataPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
				var starPoint = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0];
				var maxYValue = ((NumericYAxis)chart.Axes[1]).MaximumValue;
				var increment = 1;

				switch (tuningModePicker.SelectedIndex)
				{
					case 0:
						foreach (ChartDataPoint point in dataPoints)
						{
							// Exact double equality works because the cursor X is always copied
							// from a curve point's X, or is 0, which matches the first point.
							if (point.X == starPoint.X)
							{
								if (point.Y + increment <= maxYValue)
									point.Y = point.Y + increment;
								else
									point.Y = maxYValue;
								break;
							}
						}
						break;
					case 1:
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.Y + increment <= maxYValue)
								point.Y = point.Y + increment;
							else
								point.Y = maxYValue;
						}
						break;
					case 2:
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.X <= starPoint.X)
							{
								if (point.Y + increment <= maxYValue)
									point.Y = point.Y + increment;
								else
									point.Y = maxYValue;
							}
						}
						break;
					case 3:
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.X >= starPoint.X)
							{
								if (point.Y + increment <= maxYValue)
									point.Y = point.Y + increment;
								else
									point.Y = maxYValue;
							}
						}
						break;
					case 4:
						//Set all points to the values of the selected point (shortcut for initialise)
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.X == starPoint.X)
							{
								foreach (ChartDataPoint dataPoint in dataPoints)
								{
									dataPoint.Y = point.Y;
								}
								break;
							}
						}
						break;
				}

				// The points were changed in place. The same list is assigned back to ItemsSource
				// before the label is refreshed and the table is written.
				chart.Series[0].ItemsSource = dataPoints;
				SetGraphInfoLabel();
				await WriteGraphChange();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Mirrors tuneUp_Tapped with the same picker scopes, lowering by 1 and clamping to the Y
		/// axis minimum.
		/// </summary>
		private async void tuneDown_Tapped(object sender, EventArgs e)
		{
			try
			{
				var dataPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
				var starPoint = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0];
				var minYValue = ((NumericYAxis)chart.Axes[1]).MinimumValue;
				var increment = 1;

				switch (tuningModePicker.SelectedIndex)
				{
					case 0:
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.X == starPoint.X)
							{
								if (point.Y - 1 >= minYValue)
									point.Y = point.Y - increment;
								else
									point.Y = minYValue;
								break;
							}
						}
						break;
					case 1:
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.Y - increment >= minYValue)
								point.Y = point.Y - increment;
							else
								point.Y = minYValue;
						}
						break;
					case 2:
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.X <= starPoint.X)
							{
								if (point.Y - increment >= minYValue)
									point.Y = point.Y - increment;
								else
									point.Y = minYValue;
							}
						}
						break;
					case 3:
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.X >= starPoint.X)
							{
								if (point.Y - increment >= minYValue)
									point.Y = point.Y - increment;
								else
									point.Y = minYValue;
							}
						}
						break;
					case 4:
						//Set all points to the values of the selected point (shortcut for initialise)
						foreach (ChartDataPoint point in dataPoints)
						{
							if (point.X == starPoint.X)
							{
								foreach (ChartDataPoint dataPoint in dataPoints)
								{
									dataPoint.Y = point.Y;
								}
								break;
							}
						}
						break;
				}

				chart.Series[0].ItemsSource = dataPoints;
				SetGraphInfoLabel();
				await WriteGraphChange();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Moves only the cursor and writes nothing to the device. If no curve point matches the
		/// cursor X, Find returns null, IndexOf gives -1, and the cursor stays where it is.
		/// </summary>
		void tuneLeft_Tapped(object sender, EventArgs e)
		{
			try
			{
				var index = 0;
				var dataPoints = new List<ChartDataPoint>();
				var data = (List<ChartDataPoint>)chart.Series[index].ItemsSource;
				var adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;
				ChartDataPoint startPoint = data.Find(p => p.X == adjustmentPoints[0].X);
				int startIndex = data.IndexOf(startPoint);

				if (startIndex > 0)
				{
					// A new two-point list is built at the previous point's X, spanning the Y
					// axis, so the cursor stays a full-height vertical line.
					dataPoints.Add(new ChartDataPoint(data[startIndex - 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
					dataPoints.Add(new ChartDataPoint(data[startIndex - 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));

					chart.Series[1].ItemsSource = dataPoints;

					SetGraphInfoLabel();
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Same as tuneLeft_Tapped but one point to the right. The cursor stops at the last point.
		/// An unmatched cursor (index -1) jumps to the first point.
		/// </summary>
		void tuneRight_Tapped(object sender, EventArgs e)
		{
			try
			{
				var index = 0;
				var dataPoints = new List<ChartDataPoint>();
				var data = (List<ChartDataPoint>)chart.Series[index].ItemsSource;
				var adjustmentPoints = (List<ChartDataPoint>)chart.Series[1].ItemsSource;
				ChartDataPoint startPoint = data.Find(p => p.X == adjustmentPoints[0].X);
				int startIndex = data.IndexOf(startPoint);

				if (startIndex < data.Count - 1)
				{
					dataPoints.Add(new ChartDataPoint(data[startIndex + 1].X, ((NumericYAxis)chart.Axes[1]).MinimumValue));
					dataPoints.Add(new ChartDataPoint(data[startIndex + 1].X, ((NumericYAxis)chart.Axes[1]).MaximumValue));

					chart.Series[1].ItemsSource = dataPoints;

					SetGraphInfoLabel();
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Flattens the curve to the cursor point's Y, whatever mode the picker shows, then saves
		/// the result like the tune buttons do.
		/// </summary>
		private async void initialiseGraph_Tapped(object sender, EventArgs e)
		{
			try
			{
				var dataPoints = (List<ChartDataPoint>)chart.Series[0].ItemsSource;
				var starPoint = ((List<ChartDataPoint>)chart.Series[1].ItemsSource)[0];

				foreach (ChartDataPoint point in dataPoints)
				{
					if (point.X == starPoint.X)
					{
						foreach (ChartDataPoint dataPoint in dataPoints)
						{
							dataPoint.Y = point.Y;
						}
						break;
					}
				}

				chart.Series[0].ItemsSource = dataPoints;
				SetGraphInfoLabel();
				await WriteGraphChange();
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Unlike the other handlers, this one has no local try/catch, so an exception from the
		/// callback propagates.
		/// </summary>
		void flashWrite_Tapped(object sender, EventArgs e)
		{
			FlashWriteCallback();
		}

		/// <summary>
		/// Storing the index on the view model lets the constructor restore the same tuning mode
		/// next time the page is built.
		/// </summary>
		private void tuningModePicker_SelectedIndexChanged(Object sender, EventArgs e)
		{
			try
			{
				((ViewModels.BaseViewModel)BindingContext).GraphTuningModeIndex = tuningModePicker.SelectedIndex;
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Toggles the tune options panel size between 0 and 175, and any nonzero size collapses it
		/// to 0.
		/// </summary>
		void tuneMenu_Tapped(object sender, EventArgs e)
		{
			try
			{
				var vm = (ViewModels.BaseViewModel)BindingContext;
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
