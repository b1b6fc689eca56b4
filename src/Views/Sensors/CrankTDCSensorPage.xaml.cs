/*
 * Shows and edits the crank TDC sensor settings of the connected device, read from
 * App.SharedConnectedDevice's limit and setup tables. buildPage sets the checkboxes and trigger
 * button from those tables, and SetTriggerSensorLayout then sets the button icon and label for the
 * current mode. Each user change is sent through the ThreePartWriteCallback supplied by the
 * creator and is also copied into the shared setup table, so the UI and the cached device state
 * stay in step. The loadCompleted flag stops the change handlers from writing while buildPage is
 * setting controls in code, and a "ReloadPage" message rebuilds the page while it is shown.
 */
using MyApp.Helpers;
using MyApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrankTDCSensorPage : ContentPage
    {
        /// <summary>
        /// Last size seen by the page, so OnSizeAllocated can skip UpdateLayout when the size has
        /// not changed.
        /// </summary>
        private double width = 0;
        private double height = 0;

        /// <summary>
        /// False until buildPage finishes. While it is false, the checkbox and button handlers
        /// ignore events, so the IsChecked values set during a build are not sent to the device.
        /// </summary>
        private bool loadCompleted;
        /// <summary>
        /// Supplied by the creator and only invoked here: flash write on tap, three-byte writes on
        /// setting changes, and a menu rebuild after the trigger is turned on or off.
        /// </summary>
        private Action FlashWriteCallback;
        private Action<byte, byte, byte> ThreePartWriteCallback;
        private Action BuildMenuCallback;

        public CrankTDCSensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;

                ThreePartWriteCallback = threePartWriteCallback;

                BuildMenuCallback = buildMenuCallback;

                // This is the size before any layout pass. BindingContext must be set before
                // UpdateLayout runs, because UpdateLayout casts it to BaseViewModel.
                width = Width;
                height = Height;

    		    BindingContext = vm;

                UpdateLayout();

                // buildPage is queued on the main thread rather than called inline, so it runs
                // after the constructor returns. Until then loadCompleted is still false.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Another part of the app can ask for a rebuild. loadCompleted is cleared first so
                // the handlers stay quiet while buildPage resets the controls.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    loadCompleted = false;
                    Device.BeginInvokeOnMainThread(() => { buildPage(); });
                });
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing here means the subscription made in OnAppearing is active only while
            // the page is shown.
            try { MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage"); }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {

                base.OnSizeAllocated(width, height);

                // Only a real size change updates the column settings. For example, a repeated
                // allocation of 400x800 is ignored.
                if (this.width != width || this.height != height)
                {
    			    this.width = width;
    			    this.height = height;
    			    UpdateLayout();
    		    }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
		}

        private void UpdateLayout()
        {
            try
            {

                var vm = (BaseViewModel)BindingContext;

                // Wider than tall counts as landscape. For example, 800x400 gives name 200, value
                // 100 and Start alignment, while 400x800 gives 115, 50 and Center.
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
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        /// <summary>
        /// Resets all trigger controls to visible, enabled and unchecked, then narrows them by the
        /// limit table. Min and max of 255 hide the trigger checkbox. Min and max of 0 lock it off.
        /// Otherwise the setup mode sets the checked state, and matching min and max lock the
        /// checkboxes.
        /// </summary>
        public void buildPage()
        {
            try
            {
                activeSensorsTriggerCheckBox.IsChecked = false;
                activeSensorsTriggerTestCheckBox.IsChecked = false;
                activeSensorsTriggerCheckBox.IsVisible = true;
                activeSensorsTriggerCheckBox.IsEnabled = true;
                activeSensorsTriggerTestCheckBox.IsEnabled = true;
                activeSensorsTriggerButton.IsEnabled = true;

                // In this case the rest of the method is skipped, including
                // SetTriggerSensorLayout, and only the main checkbox is hidden.
                if (App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMax == 255)
                {
                    activeSensorsTriggerCheckBox.IsVisible = false;
                }
                else if (App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin == App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMax && App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin == 0)
                {
                    // Min and max are both 0, so the mode can only be off. The checkbox is shown
                    // but cannot be changed, and the test and orientation controls are hidden.
                    activeSensorsTriggerCheckBox.IsEnabled = false;
                    activeSensorsTriggerTestCheckBox.IsVisible = false;
                    activeSensorsTriggerButton.IsVisible = false;
                }
                else
                {
                    // Modes 1 and 2 both mean the trigger is on and differ only in orientation,
                    // which SetTriggerSensorLayout shows. Any other value leaves both checkboxes
                    // unchecked from the reset above.
                    switch (App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode)
                    {
                        case 0:
                            activeSensorsTriggerCheckBox.IsChecked = false;
                            activeSensorsTriggerTestCheckBox.IsChecked = false;
                            activeSensorsTriggerTestCheckBox.IsVisible = false;
                            activeSensorsTriggerButton.IsVisible = false;
                            break;
                        case 1:
                            activeSensorsTriggerCheckBox.IsChecked = true;
                            activeSensorsTriggerTestCheckBox.IsChecked = App.SharedConnectedDevice.SetupTableData.CrankTDCSensorTestMode;
                            activeSensorsTriggerTestCheckBox.IsVisible = true;
                            activeSensorsTriggerButton.IsVisible = true;
                            break;
                        case 2:
                            activeSensorsTriggerCheckBox.IsChecked = true;
                            activeSensorsTriggerTestCheckBox.IsChecked = App.SharedConnectedDevice.SetupTableData.CrankTDCSensorTestMode;
                            activeSensorsTriggerTestCheckBox.IsVisible = true;
                            activeSensorsTriggerButton.IsVisible = true;
                            break;
                    }

                    // When min equals max the mode is fixed. For example, min=max=1 checks and
                    // locks both checkboxes but keeps the button enabled, so the orientation can
                    // still be toggled.
                    if (App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin == App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMax)
                    {
                        switch(App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin)
                        {
                            case 0:
                                activeSensorsTriggerCheckBox.IsEnabled = false;
                                activeSensorsTriggerTestCheckBox.IsEnabled = false;
                                activeSensorsTriggerButton.IsEnabled = false;
                                break;
                            case 1:
                                activeSensorsTriggerCheckBox.IsEnabled = false;
                                activeSensorsTriggerTestCheckBox.IsEnabled = false;
                                activeSensorsTriggerButton.IsEnabled = true;
                                break;
                            case 2:
                                activeSensorsTriggerCheckBox.IsEnabled = false;
                                activeSensorsTriggerTestCheckBox.IsEnabled = false;
                                activeSensorsTriggerButton.IsEnabled = true;
                                break;
                        }
                    }

                    SetTriggerSensorLayout();

                }

                // Set last, so handlers react only to user changes made after the build.
                loadCompleted = true;
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Passes the tap straight to the creator's flash-write action, without the
            // loadCompleted guard the other handlers use.
            FlashWriteCallback();
        }

        /// <summary>
        /// Mode 1 shows the down-arrow icon with a falling label, and mode 2 shows the up-arrow
        /// icon with a rising label. Any other mode hides the test checkbox and button and clears
        /// the label.
        /// </summary>
        public void SetTriggerSensorLayout()
        {
            try
            {
                switch (App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode)
                {
                    case 1:
                        activeSensorsTriggerTestCheckBox.IsVisible = true;
                        activeSensorsTriggerButton.IsVisible = true;
                        activeSensorsTriggerButton.Source = "icon_greenarrowdown.png";
                        activeSensorsTriggerLabel.Text = "Orientatioin - [Falling]";
                        break;
                    case 2:
                        activeSensorsTriggerTestCheckBox.IsVisible = true;
                        activeSensorsTriggerButton.IsVisible = true;
                        activeSensorsTriggerButton.Source = "icon_greenarrowup.png";
                        activeSensorsTriggerLabel.Text = "Orientatioin - [Rising]";
                        break;
                    default:
                        activeSensorsTriggerTestCheckBox.IsVisible = false;
                        activeSensorsTriggerButton.IsVisible = false;
                        activeSensorsTriggerLabel.Text = "";
                        break;
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void activeSensorsTriggerButton_Tapped(object sender, EventArgs e)
        {
            try
            {

                // Ignores taps that arrive before buildPage has finished.
                if (loadCompleted == true)
                {
                    // Toggles the orientation: mode 1 becomes 2, and any other mode, including 0,
                    // becomes 1. The device write is sent before the cached setup value is
                    // updated.
                    if (App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode == 1)
                    {
                        ThreePartWriteCallback(0xE6, 0x14, 0x02);
                        App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode = 2;
                    }
                    else
                    {
                        ThreePartWriteCallback(0xE6, 0x14, 0x01);
                        App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode = 1;
                    }

                    SetTriggerSensorLayout();
                }

            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void activeSensorsTriggerCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {

                if (loadCompleted == true)
                {
                    // Turning the trigger on always starts in mode 1 (falling), whatever
                    // orientation was used before.
                    if (activeSensorsTriggerCheckBox.IsChecked == true)
                    {
                        ThreePartWriteCallback(0xE6, 0x14, 0x01);
                        App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode = 1;
                    }
                    else
                    {
                        ThreePartWriteCallback(0xE6, 0x14, 0x00);
                        App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode = 0;
                        // If the test checkbox was checked, this change fires its handler, which
                        // is already unguarded at this point and also writes test mode 0 to the
                        // device.
                        activeSensorsTriggerTestCheckBox.IsChecked = false;
                    }

                    SetTriggerSensorLayout();

                    // Lets the creator rebuild its menu, since the trigger being on or off has
                    // just changed.
                    BuildMenuCallback();
                }

            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        private void activeSensorsTriggerTestCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    // Convert.ToByte turns the checkbox state into 1 for checked and 0 for
                    // unchecked, which is sent as the third byte of the write.
                    ThreePartWriteCallback(0xE6, 0x4A, Convert.ToByte(activeSensorsTriggerTestCheckBox.IsChecked));
                    App.SharedConnectedDevice.SetupTableData.CrankTDCSensorTestMode = activeSensorsTriggerTestCheckBox.IsChecked;
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        //*****************************************************************
        // END OF CLASS
        //*****************************************************************

    }

    //*********************************************************************
    // END OF NAMESPACE
    //*********************************************************************
}
