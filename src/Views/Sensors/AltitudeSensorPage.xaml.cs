/*
 * Shows and edits the altitude-sensor settings of App.SharedConnectedDevice: the mode in
 * SetupTableData.AltitudeSelectionType (0, 1 or 2), an ignition timing adjustment, and a sensor
 * calibration value edited in a dialog. buildPage reads LimitTableData to hide, disable or bound
 * each control, then loads the current SetupTableData values. The event handlers work the other
 * way: they update SetupTableData and send each change through the caller's three-byte write
 * callback. The loadCompleted flag keeps the two directions apart: while it is false, controls are
 * filled from code and their change events write nothing. A "ReloadPage" message received while
 * the page is visible reruns buildPage, and size changes switch the view model's column settings
 * between wide and narrow values.
 */
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AltitudeSensorPage : ContentPage
    {
        /// <summary>
        /// Last size the layout was applied for; OnSizeAllocated compares against it so the column
        /// settings are reset only on a real change.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Gate checked by every change handler. While false, setting IsChecked or Value from code
        /// writes nothing to the device. If buildPage throws before its end, the flag stays false
        /// and user edits are ignored until a reload succeeds.
        /// </summary>
        private bool loadCompleted = false;
        private Action FlashWriteCallback;
        /// <summary>
        /// Receives 0xe6, then a second byte that differs per setting (0x65 altitude mode, 0x5e
        /// ignition timing, 0x6c calibration on this page), then the value byte.
        /// </summary>
        private Action<byte, byte, byte> ThreePartWriteCallback;
        /// <summary>
        /// Called after an altitude mode change, once SetupTableData already holds the new type.
        /// </summary>
        private Action BuildMenuCallback;

        public AltitudeSensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, ViewModels.BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();

                this.FlashWriteCallback = flashWriteCallback;
                this.ThreePartWriteCallback = threePartWriteCallback;
                this.BuildMenuCallback = buildMenuCallback;

                // Seeds the cached size with whatever the page reports before layout, so
                // UpdateLayout can run now; OnSizeAllocated replaces it once a real size arrives.
                width = Width;
                height = Height;

                // Must come before UpdateLayout, which casts BindingContext to BaseViewModel and
                // writes the column settings into it.
                BindingContext = vm;

                UpdateLayout();

                // Queued rather than called inline, so buildPage runs on the main thread after the
                // constructor returns. loadCompleted is still false from its initializer, so the
                // checkbox events raised while the controls are filled send nothing.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Listens for ReloadPage from any sender while the page is shown. Clearing
                // loadCompleted before the queued rebuild stops the control resets in buildPage
                // from being written back to the device.
                MessagingCenter.Subscribe<Object, Object>(this, "ReloadPage", (sender, args) =>
                {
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
                // Pairs with the subscription in OnAppearing, so a page that is not shown does not
                // rebuild on ReloadPage.
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                // Only a real change reapplies the layout; turning a 400×800 page to 800×400, for
                // example, switches to the wide column values.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                ViewModels.BaseViewModel vm = (ViewModels.BaseViewModel)BindingContext;

                // A page that is strictly wider than tall gets the wide values, and a square page
                // gets the narrow ones. An unset BindingContext, or one that is not a
                // BaseViewModel, makes this throw, which the catch reports.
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
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        /// <summary>
        /// Resets both checkboxes to unchecked, visible and enabled. It then applies the altitude
        /// limits, runs SetAltitudeSensorLayout, applies the ignition limits, and only then sets
        /// loadCompleted. loadCompleted must already be false, because the resets raise
        /// CheckedChanged.
        /// </summary>
        public void buildPage()
        {
            try
            {
                activeSensorsAltitudeCheckBox.IsChecked = false;
                activeSensorsAltitudeCompensateCheckbox.IsChecked = false;
                activeSensorsAltitudeCheckBox.IsVisible = true;
                activeSensorsAltitudeCheckBox.IsEnabled = true;
                activeSensorsAltitudeCompensateCheckbox.IsEnabled = true;

                // When min and max are both 255, the checkboxes and credit label are hidden. The
                // checkbox stays unchecked from the reset, so SetAltitudeSensorLayout also hides
                // the button and the ignition control.
                if (App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMax == 255)
                {
                    activeSensorsAltitudeCheckBox.IsVisible = false;
                    activeSensorsAltitudeCompensateCheckbox.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
                else if (App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMax && App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin == 0)
                {
                    // When min and max are both 0, the mode is shown but locked off, and its
                    // dependent controls are hidden.
                    activeSensorsAltitudeCheckBox.IsEnabled = false;
                    activeSensorsAltitudeCompensateCheckbox.IsVisible = false;
                    activeSensorsAltitudeButton.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
                else
                {
                    // Maps the stored mode onto the checkboxes: 0 leaves both unchecked, 1 checks
                    // only the altitude box, and 2 checks both and shows the credit label. Any
                    // other value keeps the unchecked reset.
                    switch (App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType)
                    {
                        case 0:
                            activeSensorsAltitudeCheckBox.IsChecked = false;
                            activeSensorsAltitudeCompensateCheckbox.IsChecked = false;
                            activeSensorsAltitudeCompensateCheckbox.IsVisible = false;
                            activeSensorsAltitudeButton.IsVisible = false;
                            creditLabel.IsVisible = false;
                            break;
                        case 1:
                            activeSensorsAltitudeCheckBox.IsChecked = true;
                            activeSensorsAltitudeCompensateCheckbox.IsChecked = false;
                            activeSensorsAltitudeCompensateCheckbox.IsVisible = true;
                            activeSensorsAltitudeButton.IsVisible = true;
                            creditLabel.IsVisible = false;
                            break;
                        case 2:
                            activeSensorsAltitudeCheckBox.IsChecked = true;
                            activeSensorsAltitudeCompensateCheckbox.IsChecked = true;
                            activeSensorsAltitudeCompensateCheckbox.IsVisible = true;
                            activeSensorsAltitudeButton.IsVisible = true;
                            creditLabel.IsVisible = true;
                            break;
                    }

                    // When min equals max, both checkboxes are locked in the state chosen above.
                    if(App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMax)
                    {
                        switch (App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin)
                        {
                            case 0d:
                                activeSensorsAltitudeCheckBox.IsEnabled = false;
                                activeSensorsAltitudeCompensateCheckbox.IsEnabled = false;
                                creditLabel.IsVisible = false;
                                break;
                            case 1d:
                                activeSensorsAltitudeCheckBox.IsEnabled = false;
                                activeSensorsAltitudeCompensateCheckbox.IsEnabled = false;
                                creditLabel.IsVisible = false;
                                break;
                            case 2d:
                                activeSensorsAltitudeCheckBox.IsEnabled = false;
                                activeSensorsAltitudeCompensateCheckbox.IsEnabled = false;
                                creditLabel.IsVisible = true;
                                break;
                        }
                    }                    
                }

                // Runs after the switch, so it has the last word on the compensate box, button,
                // ignition control and credit label. For example, with min = max = 2 and stored
                // mode 1, the fixed-range case shows the credit label, but this call hides it
                // again because compensate is unchecked.
                SetAltitudeSensorLayout();

                // Only hiding happens here; for any other range, the visibility chosen by
                // SetAltitudeSensorLayout stands.
                if (App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin == 255 && App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMax == 255)
                {
                    ignitionTimingAdjustmentNumericUpDown.IsVisible = false;
                }
                else
                {
                    ignitionTimingAdjustmentNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment;

                    // When min equals max, the control keeps its current bounds and is disabled
                    // instead.
                    if (App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin == App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMax)
                    {
                        ignitionTimingAdjustmentNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        ignitionTimingAdjustmentNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin;
                        ignitionTimingAdjustmentNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMax;
                    }
                }

                // From here on, user changes are written to the device.
                loadCompleted = true;
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Hands the flash write to the caller's action; the page keeps no state about it.
            FlashWriteCallback();
        }

        /// <summary>
        /// Decides visibility from the altitude checkbox alone. When checked, it shows the
        /// compensate box and calibration button, shows the ignition control unless its limits are
        /// 255/255, and shows the credit label only if compensate is also checked. When unchecked,
        /// it hides all four.
        /// </summary>
        public void SetAltitudeSensorLayout()
        {
            try
            {
                if (activeSensorsAltitudeCheckBox.IsChecked)
                {
                    activeSensorsAltitudeCompensateCheckbox.IsVisible = true;
                    activeSensorsAltitudeButton.IsVisible = true;
                    ignitionTimingAdjustmentNumericUpDown.IsVisible = !(App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin == 255 && App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMax == 255);
                    creditLabel.IsVisible = activeSensorsAltitudeCompensateCheckbox.IsChecked;
                }
                else
                {
                    activeSensorsAltitudeCompensateCheckbox.IsVisible = false;
                    activeSensorsAltitudeButton.IsVisible = false;
                    ignitionTimingAdjustmentNumericUpDown.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        private void activeSensorsAltitudeCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // If compensate was checked, clearing it fires that box's handler now, which
                    // writes 0x01 and sets type 1. The write below then sets the final value, so
                    // unchecking altitude with compensate on sends 0x01 and then 0x00.
                    activeSensorsAltitudeCompensateCheckbox.IsChecked = false;

                    if (activeSensorsAltitudeCheckBox.IsChecked)
                    {
                        ThreePartWriteCallback(0xe6, 0x65, 0x01);
                        App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType = 1;
                    }
                    else
                    {
                        ThreePartWriteCallback(0xe6, 0x65, 0x00);
                        App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType = 0;
                    }

                    SetAltitudeSensorLayout();

                    // Called last so the menu is rebuilt from the already-updated
                    // AltitudeSelectionType.
                    BuildMenuCallback();
                }
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        private void activeSensorsAltitudeCompensateCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Mode 2 needs both boxes checked. Every other combination writes mode 1,
                    // including the call made when the altitude handler clears this box.
                    if (activeSensorsAltitudeCompensateCheckbox.IsChecked && activeSensorsAltitudeCheckBox.IsChecked)
                    {
                        ThreePartWriteCallback(0xe6, 0x65, 0x02);
                        App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType = 2;

                        creditLabel.IsVisible = true;
                    }
                    else
                    {
                        ThreePartWriteCallback(0xe6, 0x65, 0x01);
                        App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType = 1;

                        creditLabel.IsVisible = false;
                    }
                }
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        private void ignitionTimingAdjustmentNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Convert.ToInt32 rounds to the nearest integer, ties to even (2.5 becomes 2).
                    // Convert.ToByte throws OverflowException outside 0–255, which the catch
                    // reports after SetupTableData has already taken the new value.
                    App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment = Convert.ToInt32(ignitionTimingAdjustmentNumericUpDown.Value);
                    ThreePartWriteCallback(0xe6, 0x5e, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment));
                }
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        private void activeSensorsAltitudeButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Closing the gate lets the bounds and value be set without the value-changed
                // handler writing; out-of-range values are written explicitly below instead.
                loadCompleted = false;

                altitudeCalibrationValveNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin;
                altitudeCalibrationValveNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax;

                // A stored value outside the limits is clamped to the nearest limit and written.
                // With limits 10–50 and a stored 60, for example, 50 goes to the control, to
                // SetupTableData and to the device. An in-range value is only displayed.
                if (App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration < App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin)
                {
                    altitudeCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin;
                    App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration = Convert.ToInt32(altitudeCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xe6, 0x6c, (byte)App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration);
                }
                else if (App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration > App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax)
                {
                    altitudeCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax;
                    App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration = Convert.ToInt32(altitudeCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xe6, 0x6c, (byte)App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration);
                }
                else
                {
                    altitudeCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration;
                }

                // The dialog opens only after the value is settled, and reopening the gate means
                // later edits in it are written.
                altitudeCalibrationDialog.IsVisible = true;

                loadCompleted = true;
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }

        private void closeAltitudeCalibration_Tapped(object sender, EventArgs e)
        {
            // Only hides the dialog; each calibration change has already been written by the
            // value-changed handler.
            altitudeCalibrationDialog.IsVisible = false;
        }

        private void doneAltitudeCalibration_Tapped(object sender, EventArgs e)
        {
            // Same as closing: nothing is committed here, because changes were sent as they
            // happened.
            altitudeCalibrationDialog.IsVisible = false;
        }

        private void altitudeCalibrationValveNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Each change of the calibration control is sent immediately. In the default
                    // unchecked context, the (byte) cast keeps only the low eight bits, so 300
                    // would be sent as 44.
                    App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration = Convert.ToInt32(altitudeCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xe6, 0x6c, (byte)App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration);
                }
            }
            catch (Exception Ex)
            {
                Crashes.TrackError(Ex);
            }
        }
    }
}
