/*
 * Shows and edits the fuel pressure sensor settings of the shared connected device, reading its
 * limit and setup tables through App.SharedConnectedDevice. buildPage turns those tables into
 * checkbox and button states, and SetFuelPressureSensorLayout then derives the dependent
 * visibility from the main checkbox. User changes go back to the device through
 * ThreePartWriteCallback and are mirrored into the setup table, after which BuildMenuCallback lets
 * the owner rebuild its menu. The loadCompleted flag separates programmatic updates from user
 * edits, because the handlers only write while it is true. A "ReloadPage" message, subscribed only
 * while the page is shown, rebuilds the page.
 */
using MyApp.ViewModels;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using System;

namespace MyApp.Views.Sensors
{
    public partial class FuelPressureSensorPage : ContentPage
    {
        /// <summary>
        /// Last size seen by OnSizeAllocated; UpdateLayout compares these two to pick landscape or
        /// portrait column widths.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// Gate for the change handlers. It is false while buildPage or the calibration dialog sets
        /// control values, so those programmatic changes fire CheckedChanged or ValueChanged
        /// without writing to the device. It starts false, so nothing is written until the first
        /// buildPage finishes.
        /// </summary>
        bool loadCompleted = false;
        /// <summary>
        /// These callbacks are supplied by the owner of the page and are called without null
        /// checks.
        /// </summary>
        readonly Action FlashWriteCallback;
        readonly Action<byte, byte, byte> ThreePartWriteCallback;
        readonly Action BuildMenuCallback;
        /// <summary>
        /// BindingContext must be set before UpdateLayout, because that method casts it to
        /// BaseViewModel. Width and Height are read before any layout pass, when Xamarin.Forms
        /// reports both as -1, so the first UpdateLayout sees them equal and picks the portrait
        /// widths; OnSizeAllocated corrects this once a real size arrives.
        /// </summary>
        public FuelPressureSensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;
                width = Width;
                height = Height;
                BindingContext = vm;
                UpdateLayout();
                // buildPage is posted to the main thread rather than called directly, so it runs
                // after the constructor returns and touches the named controls on the UI thread.
                Device.BeginInvokeOnMainThread(() => { buildPage(); });
            }
            catch (Exception ex)
            {
                // Errors are reported to App Center and swallowed, so a failed constructor still
                // returns a page, possibly without its callbacks or binding context.
                Crashes.TrackError(ex);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The subscription lives only between OnAppearing and OnDisappearing, so reload
                // messages sent while the page is hidden are not received.
                MessagingCenter.Subscribe<Object, Object>(this, "ReloadPage", (sender, args) =>
                {
                    // Clearing the flag first keeps buildPage's checkbox resets from being sent
                    // back to the device as user edits.
                    loadCompleted = false;
                    Device.BeginInvokeOnMainThread(() => { buildPage(); });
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
                // Matches the subscription in OnAppearing; without it the messaging center would
                // keep delivering reloads to this page.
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
                // The parameters shadow the fields, hence the this. prefix below. Only a real size
                // change triggers UpdateLayout, so repeated layout passes at the same size leave
                // the view-model widths alone.
                base.OnSizeAllocated(width, height); //must be called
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
        /// <summary>
        /// Landscape, meaning width strictly greater than height, gets wider columns with
        /// start-aligned values, while square or portrait sizes get narrow columns with centred
        /// values. Example: 800x480 gives 200 and 100 with Start, and 480x800 gives 115 and 50 with
        /// Center. A BindingContext that is not a BaseViewModel makes the cast throw, and that
        /// error is only reported.
        /// </summary>
        private void UpdateLayout()
        {
            try
            {
                BaseViewModel baseViewModel = (BaseViewModel)BindingContext;
                if (width > height)
                {
                    baseViewModel.NameColumnWidth = 200;
                    baseViewModel.ValueColumnWidth = 100;
                    baseViewModel.ValueColumnHorizontalTextAlignment = "Start";
                }
                else
                {
                    baseViewModel.NameColumnWidth = 115;
                    baseViewModel.ValueColumnWidth = 50;
                    baseViewModel.ValueColumnHorizontalTextAlignment = "Center";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Rebuilds the controls from the device tables in three stages: it resets the checkboxes
        /// to unchecked and enabled, applies the limit and mode rules, and then lets
        /// SetFuelPressureSensorLayout settle visibility. If anything throws, loadCompleted stays
        /// false and the change handlers ignore user edits until a rebuild succeeds.
        /// </summary>
        public void buildPage()
        {
            try
            {
                activeSensorsFuelPressureCheckBox.IsChecked = false;
                activeSensorsFuelPressureShowGraphCheckBox.IsChecked = false;
                activeSensorsFuelPressureCheckBox.IsVisible = true;
                activeSensorsFuelPressureCheckBox.IsEnabled = true;
                activeSensorsFuelPressureShowGraphCheckBox.IsEnabled = true;
                activeSensorsFuelPressureButton.IsEnabled = true;
                // I/O config (limit)
                if (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == 255 && App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax == 255)
                {    //hide the checkboxes only if both bytes are 0xFF
                    // Hiding the main checkbox is enough here, because SetFuelPressureSensorLayout
                    // then hides the button, the graph checkbox and the label.
                    activeSensorsFuelPressureCheckBox.IsVisible = false;
                }
                else  //read the byte limits and set the checkboxes
                {
                    if (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax && App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == 0)
                    {
                        activeSensorsFuelPressureCheckBox.IsEnabled = false; //disable the checkboxes if both byte limit are 0x00
                        activeSensorsFuelPressureButton.IsVisible = false;
                        activeSensorsFuelPressureShowGraphCheckBox.IsVisible = false;
                        creditLabel.IsVisible = false;
                    }
                    else //set the checkboxes
                    {
                        // The mode byte maps 0 to unchecked, 1 to checked without graph and 2 to
                        // checked with graph. Any other value leaves the unchecked reset state.
                        switch (App.SharedConnectedDevice.SetupTableData.FuelPressureMode)
                        {
                            case 0: //Read map - OFF
                                activeSensorsFuelPressureCheckBox.IsChecked = false;
                                activeSensorsFuelPressureShowGraphCheckBox.IsChecked = false;
                                activeSensorsFuelPressureShowGraphCheckBox.IsVisible = false;
                                activeSensorsFuelPressureButton.IsVisible = false;
                                creditLabel.IsVisible = false;
                                break;
                            case 1: //Read map - Is On
                                activeSensorsFuelPressureCheckBox.IsChecked = true;
                                activeSensorsFuelPressureShowGraphCheckBox.IsChecked = false;
                                activeSensorsFuelPressureShowGraphCheckBox.IsVisible = true;
                                activeSensorsFuelPressureButton.IsVisible = true;
                                creditLabel.IsVisible = false;
                                break;
                            case 2: //Read map - Is On with graph
                                activeSensorsFuelPressureCheckBox.IsChecked = true;
                                activeSensorsFuelPressureShowGraphCheckBox.IsChecked = true;
                                activeSensorsFuelPressureShowGraphCheckBox.IsVisible = true;
                                activeSensorsFuelPressureButton.IsVisible = true;
                                creditLabel.IsVisible = true;
                                break;
                        }

                        // A minimum equal to the maximum means the mode cannot be changed, so all
                        // controls are disabled while still showing the stored state. Example: min
                        // 2 and max 2 lock the controls with the credit label shown, while min 1
                        // and max 3 leave them editable. Minimum values above 2 change nothing
                        // here.
                        switch (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin)
                        {
                            case 0:
                            case 1:
                                if (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax)
                                {
                                    activeSensorsFuelPressureCheckBox.IsEnabled = false;
                                    activeSensorsFuelPressureShowGraphCheckBox.IsEnabled = false;
                                    activeSensorsFuelPressureButton.IsEnabled = false;
                                    creditLabel.IsVisible = false;
                                }
                                break;
                            case 2:
                                if (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax)
                                {
                                    activeSensorsFuelPressureCheckBox.IsEnabled = false;
                                    activeSensorsFuelPressureShowGraphCheckBox.IsEnabled = false;
                                    activeSensorsFuelPressureButton.IsEnabled = false;
                                    creditLabel.IsVisible = true;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                // This runs after the switches, so its visibility decisions override those made
                // above; only the checked and enabled states set above survive unchanged.
                SetFuelPressureSensorLayout();
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        void flashWrite_Tapped(System.Object sender, System.EventArgs e)
        {
            // Forwards the tap to the owner unchanged, with no loadCompleted check.
            FlashWriteCallback();
        }

        /// <summary>
        /// Derives the visibility of the button, the graph checkbox and the credit label from the
        /// main checkbox: if it is hidden or unchecked, all three are hidden. When it is checked,
        /// the graph checkbox shows, the label follows the graph checkbox, and the calibration
        /// button shows unless both calibration limits are 0xFF.
        /// </summary>
        public void SetFuelPressureSensorLayout()  //for each active sensor item for the main menu
        {
            try
            {
                if (activeSensorsFuelPressureCheckBox.IsVisible == false)
                {
                    activeSensorsFuelPressureButton.IsVisible = false;
                    activeSensorsFuelPressureShowGraphCheckBox.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
                else
                {
                    if (activeSensorsFuelPressureCheckBox.IsChecked == true)
                    {
                        if (activeSensorsFuelPressureCheckBox.IsVisible == true)
                        {
                            // Both calibration limits at 0xFF hide the calibration button even
                            // with the sensor on.
                            if (App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMax == 0xFF && App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMin == 0xFF)
                            {
                                activeSensorsFuelPressureButton.IsVisible = false;
                            }
                            else
                            {
                                activeSensorsFuelPressureButton.IsVisible = true;
                            }
                            activeSensorsFuelPressureShowGraphCheckBox.IsVisible = true;
                            creditLabel.IsVisible = activeSensorsFuelPressureShowGraphCheckBox.IsChecked;
                        }
                        else
                        {
                            activeSensorsFuelPressureButton.IsVisible = false;
                            activeSensorsFuelPressureShowGraphCheckBox.IsVisible = false;
                            creditLabel.IsVisible = false;
                        }
                    }
                    else
                    {
                        activeSensorsFuelPressureButton.IsVisible = false;
                        activeSensorsFuelPressureShowGraphCheckBox.IsVisible = false;
                        creditLabel.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the calibration dialog after loading the stored calibration value into the up-down
        /// control, clamped to the device limits. loadCompleted is cleared so that setting Minimum,
        /// Maximum and Value does not fire a write through
        /// fuelCalibrationValveNumericUpDown_ValueChanged; only the clamp branches write, and they
        /// do so explicitly.
        /// </summary>
        void activeSensorsFuelPressureButton_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                loadCompleted = false;
                // Equal limits leave no range to choose from, so the control is disabled and its
                // bounds are left as they were.
                if (App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMin == App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMax)
                {
                    fuelCalibrationValveNumericUpDown.IsEnabled = false;
                }
                else
                {
                    fuelCalibrationValveNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMin;
                    fuelCalibrationValveNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMax;
                }
                // Clamping example: with limits 10 to 40, a stored 5 sets the control to 10,
                // stores 10 and sends 10 to the device. A stored 50 becomes 40 in the same way,
                // and a stored 25 is shown unchanged with no write.
                if (App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate < App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMin) //if out of bounds
                {
                    fuelCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMin;
                    App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate = Convert.ToInt32(fuelCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, (byte)0x5A, (byte)App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate);
                }
                else if (App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate > App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMax)
                {
                    fuelCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.LimitTableData.FuelSensorCalibrateMax;
                    App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate = Convert.ToInt32(fuelCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, (byte)0x5A, (byte)App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate);
                }
                else
                {
                    fuelCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate;
                }

                fuelPressureCalibrationDialog.IsVisible = true;
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Maps the main checkbox to mode 1 or mode 0 and records the mode in the setup table, so
        /// later rebuilds match what was sent to the device.
        /// </summary>
        void activeSensorsFuelPressureCheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    if (activeSensorsFuelPressureCheckBox.IsChecked == true)
                    {
                        ThreePartWriteCallback(0xE6, (byte)0x58, (byte)0x01);  //Read map - Is On
                        App.SharedConnectedDevice.SetupTableData.FuelPressureMode = 0x01;
                    }
                    else
                    {
                        // If the graph box was checked, unchecking it fires its own handler first,
                        // which writes mode 1; the mode 0 write below comes after that, so the
                        // device and the setup table end at 0.
                        activeSensorsFuelPressureShowGraphCheckBox.IsChecked = false;
                        ThreePartWriteCallback(0xE6, (byte)0x58, (byte)0x00);    //Read map - OFF
                        App.SharedConnectedDevice.SetupTableData.FuelPressureMode = 0x00;
                    }
                    // Refreshes the dependent visibility before asking the owner to rebuild its
                    // menu.
                    SetFuelPressureSensorLayout();
                    BuildMenuCallback();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Switches between mode 2 and mode 1. The label is set directly here; when this runs
        /// because the main checkbox was unchecked, the main handler's later
        /// SetFuelPressureSensorLayout call hides the label again.
        /// </summary>
        void activeSensorsFuelPressureShowGraphCheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    if (activeSensorsFuelPressureShowGraphCheckBox.IsChecked == true)
                    {
                        ThreePartWriteCallback(0xE6, (byte)0x58, (byte)0x02); //Read map - Is On with graph
                        App.SharedConnectedDevice.SetupTableData.FuelPressureMode = 0x02;
                        creditLabel.IsVisible = true;
                    }
                    else
                    {
                        ThreePartWriteCallback(0xE6, (byte)0x58, (byte)0x01);  //Read map - Is On
                        App.SharedConnectedDevice.SetupTableData.FuelPressureMode = 0x01;
                        creditLabel.IsVisible = false;
                    }
                    BuildMenuCallback();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        //Calibration Dialog and Page 
        void closeFuelPresCalibration_Tapped(System.Object sender, System.EventArgs e)
        {
            // Closing only hides the dialog, because each value change was already written by
            // fuelCalibrationValveNumericUpDown_ValueChanged, so there is nothing to commit or
            // undo.
            fuelPressureCalibrationDialog.IsVisible = false;
        }

        void doneFuelPresCalibration_Tapped(System.Object sender, System.EventArgs e)
        {
            // This behaves the same as closing, since the dialog holds no pending state.
            fuelPressureCalibrationDialog.IsVisible = false;
        }

        void fuelCalibrationValveNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    // Every change while loadCompleted is true is written at once, so stepping
                    // through values sends one write per step. Convert.ToInt32 rounds a fractional
                    // double to the nearest integer, with halves going to the even number, and the
                    // byte cast keeps the low eight bits of the result.
                    App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate = Convert.ToInt32(fuelCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, (byte)0x5A, (byte)App.SharedConnectedDevice.SetupTableData.FuelSensorCalibrate);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
