/*
 * Shows and edits the water temperature sensor settings of the shared connected device, reading
 * limits from App.SharedConnectedDevice.LimitTableData and current values from SetupTableData. The
 * constructor stores three callbacks from its owner, binds the given view model, sets column
 * widths and queues buildPage on the main thread. While the page is visible, a "ReloadPage"
 * message queues buildPage again. buildPage sets the checkbox, button and credit label from the
 * limit and setup values and then sets loadCompleted, which the change handlers check so that
 * changes made by code during a build send nothing. User changes go to the device through
 * ThreePartWriteCallback and are mirrored into SetupTableData; most methods report caught
 * exceptions to App Center Crashes.
 */
using System;

using Microsoft.AppCenter.Crashes;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MyApp.ViewModels;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaterSensorPage : ContentPage
    {
        /// <summary>
        /// Last known page size; OnSizeAllocated compares against these so UpdateLayout runs only
        /// when the size really changes.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// False while buildPage or the calibration dialog setup is running; the checkbox and
        /// numeric handlers write to the device only when this is true.
        /// </summary>
        private bool loadCompleted;

        /// <summary>
        /// Invoked without a null check when the flash-write element is tapped.
        /// </summary>
        Action FlashWriteCallback;
        /// <summary>
        /// This page always passes 230 as the first byte, then 6 with the sensor mode or 44 with
        /// the calibration percentage, then the value.
        /// </summary>
        Action<byte, byte, byte> ThreePartWriteCallback;
        /// <summary>
        /// Called after the sensor checkbox changes, once the new mode is stored in SetupTableData.
        /// </summary>
        Action BuildMenuCallback;

        public WaterSensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;

                // Gives UpdateLayout starting values before the first size allocation;
                // OnSizeAllocated replaces them later.
                width = Width;
                height = Height;

                BindingContext = vm;

                // Must follow the BindingContext assignment, because UpdateLayout casts
                // BindingContext to BaseViewModel.
                UpdateLayout();

                // Queued rather than called directly, so the build runs after the constructor
                // returns; loadCompleted is still false, so checkbox changes made while building
                // send no writes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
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
                // Subscribed on each appearance and removed in OnDisappearing, so a hidden page
                // does not rebuild.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared before the rebuild is queued so that control changes made by
                    // buildPage are not sent back to the device.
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

                // For example, rotating from 400x800 to 800x400 triggers UpdateLayout, while
                // repeated allocations of the same size do nothing.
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
                BaseViewModel vm = (BaseViewModel)BindingContext;

                // Landscape (width greater than height) gets wider columns with start-aligned
                // values; portrait and square sizes get 115/50 with centred values.
                if (width > height)
                {
                    vm.NameColumnWidth = 200;
                    vm.ValueColumnWidth = 100;
                    vm.ValueColumnHorizontalTextAlignment = "Start";
                }
                else
                {
                    vm.NameColumnWidth = 115;
                    vm.ValueColumnWidth = 50;
                    vm.ValueColumnHorizontalTextAlignment = "Center";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void buildPage()
        {
            try
            {
                // Resets the controls to a default state before the limit and setup tables decide
                // what to hide or disable.
                activeSensorsWaterTempCheckBox.IsChecked = false;
                activeSensorsWaterTempCheckBox.IsVisible = true;
                activeSensorsWaterTempCheckBox.IsEnabled = true;
                activeSensorsWaterTempButton.IsEnabled = true;

                // Both mode limits at 255 hide the checkbox and credit label entirely.
                if (App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax == 255)
                {
                    activeSensorsWaterTempCheckBox.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
                else if (App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax &&
                    App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == 0)
                {
                    // Both mode limits at 0 leave the checkbox visible but disabled and hide the
                    // button.
                    activeSensorsWaterTempCheckBox.IsEnabled = false;
                    activeSensorsWaterTempButton.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
                else
                {
                    // Mode 0 unchecks and hides the button and label; modes 1 and 2 check and show
                    // them. Any other value keeps the reset state from the top of the method.
                    switch (App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode)
                    {
                        case 0:
                            activeSensorsWaterTempCheckBox.IsChecked = false;
                            activeSensorsWaterTempButton.IsVisible = false;
                            creditLabel.IsVisible = false;
                            break;
                        case 1:
                            activeSensorsWaterTempCheckBox.IsChecked = true;
                            activeSensorsWaterTempButton.IsVisible = true;
                            creditLabel.IsVisible = true;
                            break;
                        case 2:
                            activeSensorsWaterTempCheckBox.IsChecked = true;
                            activeSensorsWaterTempButton.IsVisible = true;
                            creditLabel.IsVisible = true;
                            break;
                    }

                    // When the limits allow only one mode, the user cannot change it, so the
                    // checkbox and button are disabled; the credit label stays visible for a fixed
                    // mode of 1 or 2.
                    if (App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax)
                    {
                        switch (App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin)
                        {
                            case 0:
                                activeSensorsWaterTempCheckBox.IsEnabled = false;
                                activeSensorsWaterTempButton.IsEnabled = false;
                                creditLabel.IsVisible = false;
                                break;
                            case 1:
                                activeSensorsWaterTempCheckBox.IsEnabled = false;
                                activeSensorsWaterTempButton.IsEnabled = false;
                                creditLabel.IsVisible = true;
                                break;
                            case 2:
                                activeSensorsWaterTempCheckBox.IsEnabled = false;
                                activeSensorsWaterTempButton.IsEnabled = false;
                                creditLabel.IsVisible = true;
                                break;
                        }
                    }
                }

                // Set last, so if anything above throws, loadCompleted stays false and the change
                // handlers keep ignoring input.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void flashWrite_Tapped(object sender, EventArgs e)
        {
            // No exception handling here, unlike the other handlers.
            FlashWriteCallback();
        }

        public void SetWaterCompensationSensorLayout()
        {
            try
            {
                // The button stays hidden when both calibration percentage limits are 255, even
                // with the sensor active.
                if (activeSensorsWaterTempCheckBox.IsChecked)
                {
                    if (App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMax == 255 && App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMin == 255)
                    {
                        activeSensorsWaterTempButton.IsVisible = false;
                    }
                    else
                    {
                        activeSensorsWaterTempButton.IsVisible = true;
                    }
                    creditLabel.IsVisible = true;
                }
                else
                {
                    activeSensorsWaterTempButton.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void activeSensorsWaterTempButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Turned off so that setting Minimum, Maximum and Value below does not fire a
                // write through waterCalibrationValveNumericUpDown_ValueChanged; the clamped cases
                // write explicitly instead.
                loadCompleted = false;
                // Equal limits leave nothing to adjust, so the control is disabled and its Minimum
                // and Maximum are left as they were.
                if (App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMin == App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMax)
                {
                    waterCalibrationValveNumericUpDown.IsEnabled = false;
                }
                else
                {
                    waterCalibrationValveNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMin;
                    waterCalibrationValveNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMax;
                }
                // A stored value outside the limits is clamped and written back. Example: with
                // limits 10 to 90 and a stored 5, the control shows 10, SetupTableData holds 10
                // and (230, 44, 10) is sent.
                if (App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage < App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMin)
                {
                    waterCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMin;
                    App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage = Convert.ToInt32(waterCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(230, 44, (byte)App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage);
                }
                else if (App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage > App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMax)
                {
                    waterCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.LimitTableData.WaterTemperatureSensorCalibratePercentageMax;
                    App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage = Convert.ToInt32(waterCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(230, 44, (byte)App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage);
                }
                else
                {
                    // A value already inside the limits is only shown, not written.
                    waterCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage;
                }
                waterCalibrationDialog.IsVisible = true;
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void activeSensorsWaterTempCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Convert.ToByte turns true into 1 and false into 0, so the device receives
                    // mode 1 or 0; mode 2 is never written from this page.
                    ThreePartWriteCallback(230, 6, Convert.ToByte(activeSensorsWaterTempCheckBox.IsChecked));
                    App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode = Convert.ToInt16(activeSensorsWaterTempCheckBox.IsChecked);
                    // Updates button and label visibility for the new state before the owner
                    // rebuilds its menu.
                    SetWaterCompensationSensorLayout();
                    BuildMenuCallback();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void waterCalibrationValveNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Convert.ToInt32 rounds the control's double to the nearest integer, with
                    // ties going to the even number, before it is stored and sent as a byte.
                    App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage = Convert.ToInt32(waterCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(230, 44, (byte)App.SharedConnectedDevice.SetupTableData.WaterTemperatureSensorCalibratePercentage);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void doneWaterCalibration_Tapped(object sender, EventArgs e)
        {
            // Hides the dialog only; every value change was already written when it happened.
            waterCalibrationDialog.IsVisible = false;
        }

        void closeWaterCalibration_Tapped(object sender, EventArgs e)
        {
            // Does the same as doneWaterCalibration_Tapped and does not undo changes already sent.
            waterCalibrationDialog.IsVisible = false;
        }
    }
}
