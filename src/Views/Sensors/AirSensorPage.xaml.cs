/*
 * Shows and edits the air-temperature sensor settings of the shared connected device, choosing
 * control visibility and enablement from its limit table and setup table. buildPage runs on the
 * main thread after construction and again whenever a "ReloadPage" message arrives while the page
 * is showing. It resets loadCompleted first, so the handlers that fire while the page sets
 * controls in code do not write to the device. Edits made by the user update the setup table and
 * are sent through the three-byte write callback supplied by the page's creator.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MyApp.ViewModels;

namespace MyApp.Views.Sensors
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AirSensorPage : ContentPage
	{
		/// <summary>
		/// Last size seen, so that OnSizeAllocated recomputes column widths only when the size
		/// changes.
		/// </summary>
		double width;
		double height;
		/// <summary>
		/// False while controls are being set in code; the CheckedChanged and ValueChanged handlers
		/// write nothing until it is true.
		/// </summary>
		bool loadCompleted;

		/// <summary>
		/// Supplied by the creator of the page; this page only invokes them and never replaces
		/// them.
		/// </summary>
		Action FlashWriteCallback;
		Action<byte, byte, byte> ThreePartWriteCallback;
		Action BuildMenuCallback;

		public AirSensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
		{
			try
			{
				InitializeComponent();

				this.FlashWriteCallback = flashWriteCallback;
				this.ThreePartWriteCallback = threePartWriteCallback;
				this.BuildMenuCallback = buildMenuCallback;

				width = this.Width;
				height = this.Height;

				// Must be set before UpdateLayout, which casts BindingContext to BaseViewModel.
				BindingContext = vm;

				UpdateLayout();

				// Queued rather than called directly, so buildPage runs after the constructor has
				// returned.
				Device.BeginInvokeOnMainThread(() =>
				{
					buildPage();
				});
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				// Subscribing here and unsubscribing in OnDisappearing means only a page that is
				// on screen rebuilds when this message arrives.
				MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
				{
					// Cleared before the rebuild so that setting IsChecked in code does not write
					// to the device.
					loadCompleted = false;
					Device.BeginInvokeOnMainThread(() =>
					{
						buildPage();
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
				MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			try
			{
				base.OnSizeAllocated(width, height);

				// Size allocation can repeat with the same values, and the view model is updated
				// only on a real change.
				if (this.width != width || this.height != height)
				{
					this.width = width;
					this.height = height;

					UpdateLayout();
				}
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		void UpdateLayout()
		{
			try
			{
				BaseViewModel viewModel = (BaseViewModel)BindingContext;

				// For example, 800 by 400 gives the landscape widths 200 and 100 with Start
				// alignment. Equal width and height take the portrait branch.
				if (width > height)
				{
					viewModel.NameColumnWidth = 200;
					viewModel.ValueColumnWidth = 100;
					viewModel.ValueColumnHorizontalTextAlignment = "Start";
				}
				else
				{
					viewModel.NameColumnWidth = 115;
					viewModel.ValueColumnWidth = 50;
					viewModel.ValueColumnHorizontalTextAlignment = "Center";
				}
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		public void buildPage()
		{
			try
			{
				// Resets to a default state first, because each branch below changes only some of
				// these properties.
				activeSensorsAirTempCheckBox.IsChecked = false;
				activeSensorsAirTempCheckBox.IsVisible = true;
				activeSensorsAirTempCheckBox.IsEnabled = true;
				activeSensorsAirTempButton.IsEnabled = true;

				// When both limits are 255, the sensor is treated as absent and the checkbox is
				// hidden.
				if ((App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax == 255))
				{
					activeSensorsAirTempCheckBox.IsVisible = false;
					creditLabel.IsVisible = false;
				}
				else if ((App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax &&
					App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == 0))
				{
					activeSensorsAirTempCheckBox.IsEnabled = false;
					activeSensorsAirTempButton.IsVisible = false;
					creditLabel.IsVisible = false;
				}
				else
				{
					// Any mode other than 0, 1 or 2 leaves the checkbox unchecked from the reset
					// above.
					switch (App.SharedConnectedDevice.SetupTableData.AirTempSensorMode)
					{
						case 0:
							activeSensorsAirTempCheckBox.IsChecked = false;
							activeSensorsAirTempButton.IsVisible = false;
							creditLabel.IsVisible = false;
							break;

						case 1:
							activeSensorsAirTempCheckBox.IsChecked = true;
							activeSensorsAirTempButton.IsVisible = true;
							creditLabel.IsVisible = true;
							break;

						case 2:
							activeSensorsAirTempCheckBox.IsChecked = true;
							activeSensorsAirTempButton.IsVisible = true;
							creditLabel.IsVisible = true;
							break;
					}

					// A range with equal limits fixes the mode, so the user cannot toggle the
					// checkbox.
					if (App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax)
					{
						double airTempSensorMode = App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin;

						if (airTempSensorMode == 0)
						{
							activeSensorsAirTempCheckBox.IsEnabled = false;
							activeSensorsAirTempButton.IsEnabled = false;
							creditLabel.IsVisible = false;
						}
						else if (airTempSensorMode == 1)
						{
							activeSensorsAirTempCheckBox.IsEnabled = false;
							activeSensorsAirTempButton.IsEnabled = true;
							creditLabel.IsVisible = true;
						}
						else if (airTempSensorMode == 2)
						{
							activeSensorsAirTempCheckBox.IsEnabled = false;
							activeSensorsAirTempButton.IsEnabled = true;
							creditLabel.IsVisible = true;
						}
					}

					// Runs last, so its button and label visibility overrides what the switch set.
					SetAirTemperatureSensorLayout();
				}

				loadCompleted = true;
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		void flashWrite_Tapped(System.Object sender, System.EventArgs e)
		{
			FlashWriteCallback();
		}

		public void SetAirTemperatureSensorLayout()
		{
			try
			{
				// The button is hidden when both calibration limits are 255, even while the sensor
				// is active.
				if (activeSensorsAirTempCheckBox.IsChecked)
				{
					if (App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMax == 255 && App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMin == 255)
					{
						activeSensorsAirTempButton.IsVisible = false;
					}
					else
					{
						activeSensorsAirTempButton.IsVisible = true;
					}

					creditLabel.IsVisible = true;
				}
				else
				{
					activeSensorsAirTempButton.IsVisible = false;
					creditLabel.IsVisible = false;
				}
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}
		
		void activeSensorsAirTempButton_Tapped(System.Object sender, System.EventArgs e)
		{
			try
			{
				// Keeps the Value assignments below from firing the ValueChanged write. The
				// out-of-range cases write explicitly instead.
				loadCompleted = false;

				// Set range and values
				if (App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMin == App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMax)
				{
					// Minimum and Maximum are left unchanged in this case; only Value is set
					// below.
					airCalibrationValveNumericUpDown.IsEnabled = false;
				}
				else
				{
					airCalibrationValveNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMin;
					airCalibrationValveNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMax;
				}

				// Fix out of bounds issue
				if (App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage < App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMin)
				{
					airCalibrationValveNumericUpDown.Value = (Double)App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMin;
					App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage = Convert.ToInt32(airCalibrationValveNumericUpDown.Value);

					//Send value to device
					ThreePartWriteCallback((byte)230, (byte)50, (byte)App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage);
				}
				else if (App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage > App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMax)
				{
					airCalibrationValveNumericUpDown.Value = (Double)App.SharedConnectedDevice.LimitTableData.AirTemperatureSensorCalibratePercentageMax;
					App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage = Convert.ToInt32(airCalibrationValveNumericUpDown.Value);

					//Send value to device
					ThreePartWriteCallback((byte)230, (byte)50, (byte)App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage);
				}
				else
				{
					airCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage;
				}

				airCalibrationDialog.IsVisible = true;
				loadCompleted = true;
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		void activeSensorsAirTempCheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
		{
			try
			{
				if (loadCompleted)
				{
					// Sends 1 for checked and 0 for unchecked.
					ThreePartWriteCallback((byte)230, (byte)7, Convert.ToByte(activeSensorsAirTempCheckBox.IsChecked));

					// A checked box stores mode 1, so a mode of 2 read from the device is replaced
					// by 1.
					App.SharedConnectedDevice.SetupTableData.AirTempSensorMode = Convert.ToInt16(activeSensorsAirTempCheckBox.IsChecked);

					SetAirTemperatureSensorLayout();

					// Lets the creator rebuild its menu, which may depend on whether the sensor is
					// active.
					BuildMenuCallback();
				}
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		void airCalibrationValveNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
		{
			try
			{
				if (loadCompleted)
				{
					// Convert.ToInt32 rounds the control's double to the nearest integer. The
					// result is stored, then cast to a byte for the write.
					App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage = Convert.ToInt32(airCalibrationValveNumericUpDown.Value);
					ThreePartWriteCallback((byte)230, (byte)50, (byte)App.SharedConnectedDevice.SetupTableData.AirTemperatureSensorCalibratePercentage);
				}
			}
			catch (Exception exc)
			{
				Crashes.TrackError(exc);
			}
		}

		void doneAirCalibration_Tapped(System.Object sender, System.EventArgs e)
		{
			// Closing the dialog sends nothing, because every value change was already written in
			// airCalibrationValveNumericUpDown_ValueChanged.
			airCalibrationDialog.IsVisible = false;
		}

		void closeAirCalibration_Tapped(System.Object sender, System.EventArgs e)
		{
			airCalibrationDialog.IsVisible = false;
		}
	}
}
