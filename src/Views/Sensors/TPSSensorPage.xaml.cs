/*
 * Shows the TPS sensor settings held in App.SharedConnectedDevice and sends each user change to
 * the device through the injected ThreePartWriteCallback, copying the new value into
 * SetupTableData and then calling BuildMenuCallback. buildPage sets the checkboxes from the limit
 * and setup tables while loadCompleted is false, so the CheckedChanged handlers it triggers send
 * nothing. A ReloadPage message, subscribed only while the page is shown, rebuilds the page on the
 * main thread. A calibration overlay tracks the lowest and highest readings that the owner pushes
 * in through updateTPSRealTimeValue, between a start write and a save write.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TPSSensorPage : ContentPage
    {
        /// <summary>
        /// The last page size seen, so that OnSizeAllocated only reapplies the column layout when
        /// the size actually changes.
        /// </summary>
        double width = 0;
        double height = 0;
        Action FlashWriteCallback;
        Action<Byte, Byte, Byte> ThreePartWriteCallback;
        Action BuildMenuCallback;
        /// <summary>
        /// Guards every user handler: while false, checkbox changes and button taps made by
        /// buildPage itself are ignored and send no writes.
        /// </summary>
        bool loadCompleted = false;
        /// <summary>
        /// Set by the first Calibrate press and cleared only when the dialog is reopened, so a
        /// later press of the same button acts as Save.
        /// </summary>
        bool calibrationStarted = false;
        /// <summary>
        /// True from the Calibrate press until the first reading after the start time, when the
        /// labels are reset before tracking begins.
        /// </summary>
        bool updateMinValue = false;
        /// <summary>
        /// Readings that arrive before this moment are ignored, which lets the device settle for
        /// half a second after calibration is started.
        /// </summary>
        DateTime calibrationStartTime = System.DateTime.Now;

        /// <summary>
        /// The three callbacks belong to the caller. The view model must be a BaseViewModel,
        /// because UpdateLayout casts BindingContext to that type.
        /// </summary>
        public TPSSensorPage(Action flashWriteCallback, Action<Byte, Byte, Byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;
                // Copies the page's current size before the first allocation. UpdateLayout then
                // treats equal values as portrait, and the first real OnSizeAllocated call applies
                // the correct layout.
                width = Width;
                height = Height;
                BindingContext = vm;
                UpdateLayout();
                // Posted to the main thread instead of being called inline, so the controls are
                // filled after construction finishes; loadCompleted is still false at that point.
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
                // Paired with the Unsubscribe in OnDisappearing, so repeated appear and disappear
                // cycles keep only one handler registered.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared before the rebuild so that the IsChecked changes made by buildPage
                    // do not write the same values back to the device.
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
                // Compared against the stored fields and not the parameters, so repeated
                // allocations of the same size skip the layout update.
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
        /// Landscape (width greater than height) gives columns of 200 and 100 with start-aligned
        /// values. Any other shape, including a square or an unset size, gives 115 and 50 with
        /// centred values.
        /// </summary>
        private void UpdateLayout()
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)BindingContext;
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

        /// <summary>
        /// The visibility check runs on the caller's thread, so readings are dropped outright while
        /// the dialog is hidden. All label work is posted to the main thread.
        /// </summary>
        public void updateTPSRealTimeValue(double value)
        {
            if (tpsCalibrationDialog.IsVisible)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // First reading after the start time: min is set to 100.0% and max to
                        // 0.0%, so the next reading replaces both. This reading itself is not
                        // counted.
                        if (updateMinValue)
                        {
                            if (DateTime.Now.TimeOfDay > calibrationStartTime.TimeOfDay)
                            {
                                minLabel.Text = "100.0%";
                                maxLabel.Text = "0.0%";
                                updateMinValue = false;
                                return;
                            }
                        }
                        if (!updateMinValue && calibrationStarted)
                        {
                            if (DateTime.Now.TimeOfDay > calibrationStartTime.TimeOfDay)
                            {
                                // The current extremes are read back from the label text. For
                                // example, "37.5%" becomes 37.5, so a reading of 12.34 shows
                                // "12.3%" as the new minimum. Comparisons use the rounded label
                                // value, not the unrounded reading.
                                double currMinValue = Convert.ToDouble(minLabel.Text.ToString().Replace('%', ' ').Trim(), CultureInfo.InvariantCulture);
                                if (value < currMinValue)
                                {
                                    minLabel.Text = value.ToString("N1", CultureInfo.InvariantCulture) + "%";
                                }
                                double currMaxValue = Convert.ToDouble(maxLabel.Text.ToString().Replace('%', ' ').Trim(), CultureInfo.InvariantCulture);
                                if (value > currMaxValue)
                                {
                                    maxLabel.Text = value.ToString("N1", CultureInfo.InvariantCulture) + "%";
                                }
                                // The labels stay hidden from the Calibrate press until the first
                                // reading is tracked, so the placeholder values are never shown.
                                if (!minLabel.IsVisible)
                                {
                                    minLabel.IsVisible = true;
                                    maxLabel.IsVisible = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Starts from a default state, then narrows it down. Both limits at 255 hide the sensor
        /// checkbox, and both at 0 disable it. Otherwise the setup mode selects the checked states,
        /// and equal limits lock the controls.
        /// </summary>
        public void buildPage()
        {
            try
            {
                activeSensorsTPSCheckBox.IsChecked = false;
                activeSensorsTPSShowGraphCheckbox.IsChecked = false;
                activeSensorsTPSCheckBox.IsVisible = true;
                activeSensorsTPSCheckBox.IsEnabled = true;
                activeSensorsTPSShowGraphCheckbox.IsEnabled = true;
                activeSensorsTPSButton.IsEnabled = true;
                if (App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax == 255)
                {
                    activeSensorsTPSCheckBox.IsVisible = false;
                }
                else
                {
                    if (App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax && App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == 0)
                    {
                        activeSensorsTPSCheckBox.IsEnabled = false;
                        activeSensorsTPSButton.IsVisible = false;
                        activeSensorsTPSShowGraphCheckbox.IsVisible = false;
                    }
                    else
                    {
                        // Mode 0 turns the sensor off, 1 turns it on, and 2 turns it on with the
                        // graph and the credit label. Any other value keeps the unchecked defaults
                        // set above.
                        switch (App.SharedConnectedDevice.SetupTableData.TPSSensorMode)
                        {
                            case 0:
                                activeSensorsTPSCheckBox.IsChecked = false;
                                activeSensorsTPSShowGraphCheckbox.IsChecked = false;
                                activeSensorsTPSShowGraphCheckbox.IsVisible = false;
                                activeSensorsTPSButton.IsVisible = false;
                                creditLabel.IsVisible = false;
                                break;
                            case 1:
                                activeSensorsTPSCheckBox.IsChecked = true;
                                activeSensorsTPSShowGraphCheckbox.IsChecked = false;
                                activeSensorsTPSShowGraphCheckbox.IsVisible = true;
                                activeSensorsTPSButton.IsVisible = true;
                                creditLabel.IsVisible = false;
                                break;
                            case 2:
                                activeSensorsTPSCheckBox.IsChecked = true;
                                activeSensorsTPSShowGraphCheckbox.IsChecked = true;
                                activeSensorsTPSShowGraphCheckbox.IsVisible = true;
                                activeSensorsTPSButton.IsVisible = true;
                                creditLabel.IsVisible = true;
                                break;
                        }

                        // Equal limits mean that the user cannot change the mode, so both
                        // checkboxes are disabled. The button stays usable unless the fixed mode
                        // is 0.
                        if (App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax)
                        {
                            switch (App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin)
                            {
                                case 0:
                                    activeSensorsTPSCheckBox.IsEnabled = false;
                                    activeSensorsTPSShowGraphCheckbox.IsEnabled = false;
                                    activeSensorsTPSButton.IsEnabled = false;
                                    creditLabel.IsVisible = false;
                                    break;
                                case 1:
                                    activeSensorsTPSCheckBox.IsEnabled = false;
                                    activeSensorsTPSShowGraphCheckbox.IsEnabled = false;
                                    activeSensorsTPSButton.IsEnabled = true;
                                    creditLabel.IsVisible = false;
                                    break;
                                case 2:
                                    activeSensorsTPSCheckBox.IsEnabled = false;
                                    activeSensorsTPSShowGraphCheckbox.IsEnabled = false;
                                    activeSensorsTPSButton.IsEnabled = true;
                                    creditLabel.IsVisible = true;
                                    break;
                            }
                        }
                        // Runs last and overrides the button and graph visibility chosen above,
                        // based on whether the sensor checkbox ended up checked.
                        SetTpsSensorLayout();
                    }
                }
                // Set only after every control change is done, so the handlers start responding to
                // the user from here on. An exception above leaves it false and the page inert.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        public void SetTpsSensorLayout()
        {
            try
            {
                if (activeSensorsTPSCheckBox.IsChecked)
                {
                    activeSensorsTPSShowGraphCheckbox.IsVisible = true;
                    activeSensorsTPSButton.IsVisible = true;
                }
                else
                {
                    activeSensorsTPSShowGraphCheckbox.IsVisible = false;
                    activeSensorsTPSButton.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the calibration dialog in an idle state: the tracking flags are cleared and the
        /// labels hidden, so no readings are tracked until Calibrate is pressed.
        /// </summary>
        private void activeSensorsTPSButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    tpsCalibrateButton.Text = "Calibrate";
                    calibrationStarted = false;
                    updateMinValue = false;
                    minLabel.IsVisible = false;
                    maxLabel.IsVisible = false;
                    // Only 1 (falling) and 0 (rising) update the polarity display. Any other value
                    // leaves the text and icon as they were.
                    if(App.SharedConnectedDevice.SetupTableData.TPSOperation == 1)
                    {
                        tpsPolarityLabel.Text = "[Falling]";
                        tpsPolarityImageButton.Source = "icon_greenarrowdown.png";
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.TPSOperation == 0)
                    {
                        tpsPolarityLabel.Text = "[Rising]";
                        tpsPolarityImageButton.Source = "icon_greenarrowup.png";
                    }
                    calibrationStartTime = System.DateTime.Now;
                    tpsCalibrationDialog.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends the mode as the last byte of the write and keeps SetupTableData in step, so that a
        /// later buildPage shows the same state without reading the device again.
        /// </summary>
        private void activeSensorsTPSCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    if (activeSensorsTPSCheckBox.IsChecked)
                    {
                        ThreePartWriteCallback(230, 5, 1);
                        App.SharedConnectedDevice.SetupTableData.TPSSensorMode = 1;

                        creditLabel.IsVisible = false;
                    }
                    else
                    {
                        // If the graph box was checked, clearing it runs its own handler first.
                        // That handler writes mode 1 and rebuilds the menu, and then this handler
                        // writes mode 0.
                        activeSensorsTPSShowGraphCheckbox.IsChecked = false;
                        ThreePartWriteCallback(230, 5, 0);
                        App.SharedConnectedDevice.SetupTableData.TPSSensorMode = 0;
                        creditLabel.IsVisible = false;
                    }
                    SetTpsSensorLayout();
                    BuildMenuCallback();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void activeSensorsTPSShowGraphCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Checked means mode 2 and unchecked means mode 1. Unchecking this box never
                    // turns the sensor off.
                    if (activeSensorsTPSShowGraphCheckbox.IsChecked)
                    {
                        ThreePartWriteCallback(230, 5, 2);
                        App.SharedConnectedDevice.SetupTableData.TPSSensorMode = 2;
                        creditLabel.IsVisible = true;
                    }
                    else
                    {
                        ThreePartWriteCallback(230, 5, 1);
                        App.SharedConnectedDevice.SetupTableData.TPSSensorMode = 1;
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

        /// <summary>
        /// Toggles between the two polarity values. Any value other than 0 counts as set, so it
        /// switches to 0 (rising).
        /// </summary>
        private void tpsCalibrationPolarity_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (App.SharedConnectedDevice.SetupTableData.TPSOperation == 0)
                {
                    tpsPolarityLabel.Text = "[Falling]";
                    tpsPolarityImageButton.Source = "icon_greenarrowdown.png";
                    App.SharedConnectedDevice.SetupTableData.TPSOperation = 1;
                    ThreePartWriteCallback(230, 75, 1);
                }
                else
                {
                    tpsPolarityLabel.Text = "[Rising]";
                    tpsPolarityImageButton.Source = "icon_greenarrowup.png";
                    App.SharedConnectedDevice.SetupTableData.TPSOperation = 0;
                    ThreePartWriteCallback(230, 75, 0);
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Only hides the dialog and sends nothing. Readings then stop being tracked, and the next
        /// open through the sensor button resets the calibration state.
        /// </summary>
        private void doneTPSCalibration_Tapped(object sender, EventArgs e)
        {

            tpsCalibrationDialog.IsVisible = false;
        }

        private void closeTPSCalibration_Tapped(object sender, EventArgs e)
        {

            tpsCalibrationDialog.IsVisible = false;
        }

        /// <summary>
        /// Works as a two-step button. The first press starts calibration with a write ending in 1,
        /// and the second press saves with a write ending in 3. Closing the dialog between the two
        /// presses sends no write.
        /// </summary>
        private void tpsCalibrateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (calibrationStarted == false)
                {
                    updateMinValue = true;
                    minLabel.Text = "0.0%";
                    maxLabel.Text = "0.0%";
                    ThreePartWriteCallback(230, 112, System.Convert.ToByte(1));
                    // Moves the start time half a second ahead. updateTPSRealTimeValue waits for
                    // this time before resetting the labels to 100.0% and 0.0% and then tracking.
                    calibrationStartTime = System.DateTime.Now.AddSeconds(.5);
                    tpsCalibrateButton.Text = "Save";
                    calibrationStarted = true;
                }
                else
                {
                    minLabel.IsVisible = false;
                    maxLabel.IsVisible = false;
                    ThreePartWriteCallback(230, 112, System.Convert.ToByte(3));
                    tpsCalibrateButton.Text = "Calibrate";
                    // calibrationStarted stays true after saving. The sensor button's handler
                    // clears it the next time the dialog is opened.
                    tpsCalibrationDialog.IsVisible = false;
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
