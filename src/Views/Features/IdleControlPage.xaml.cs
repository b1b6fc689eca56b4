/*
 * Shows the idle-control settings of the device in App.SharedConnectedDevice and writes the user's
 * changes back. buildPage reads each value from SetupTableData and its allowed range from
 * LimitTableData, then hides, locks or bounds the matching control. It sets loadCompleted only at
 * the end, so the change handlers ignore the events raised while controls are being filled. After
 * that, each handler copies the control's value into SetupTableData, converting display units back
 * to stored units, and passes a table code, a field code and the value byte to the write callback
 * the caller supplied. A "ReloadPage" message, heard only while the page is visible, clears
 * loadCompleted and rebuilds the page, and size changes switch the view model's column layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyApp.Helpers;
using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IdleControlPage : ContentPage
    {

        #region Private Variables

        /// <summary>
        /// Last size the layout was computed for. The constructor seeds it from Width and Height,
        /// which are -1 in Xamarin.Forms until the first layout pass, so the first OnSizeAllocated
        /// always sees a change.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Gate checked by every change handler. It is false while buildPage fills the controls, so
        /// values set by code are not sent to the device. Only the last step of a build that did
        /// not throw sets it true, so an exception partway through leaves every handler inert until
        /// the next full build.
        /// </summary>
        private bool loadCompleted = false;
        /// <summary>
        /// Makes the picker handler skip its warning once. The Cancel path clears it just before
        /// restoring the previous item, and the nested selection event raised by that restore sets
        /// it back to true.
        /// </summary>
        private bool handleSelection = true;

        /// <summary>
        /// Supplied by the page's creator; the page sends nothing to the device itself and only
        /// invokes these two delegates.
        /// </summary>
        private Action FlashWriteCallback;
        /// <summary>
        /// Called with three bytes: a table code, a field code naming the setting, and the new
        /// stored value.
        /// </summary>
        private Action<byte, byte, byte> ThreePartWriteCallback;

        #endregion

        #region Constructors

        /// <summary>
        /// The order of steps matters. InitializeComponent must create the named controls before
        /// anything touches them, and BindingContext must hold the view model before UpdateLayout
        /// casts it. A null vm makes UpdateLayout throw, which its own catch reports.
        /// </summary>
        public IdleControlPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            // Any failure here, including one in InitializeComponent, is reported to App Center
            // and swallowed, so the caller still receives a page object.
            try
            {
                InitializeComponent();

                // Setup Callbacks
                this.FlashWriteCallback = flashWriteCallback;
                this.ThreePartWriteCallback = threePartWriteCallback;

                // Setup size parameters
                width = Width;
                // Both values are still -1 at this point, so the UpdateLayout call below takes the
                // portrait branch (-1 > -1 is false) until OnSizeAllocated reports the real size.
                height = Height;

                // Setup ViewModel
                BindingContext = vm;

                // Update the page layout
                UpdateLayout();

                // The build is queued rather than called directly, so it runs on the main thread
                // after the constructor has returned and reads the device data as it stands at
                // that moment.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

        }

        #endregion

        #region Activity Events

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription lasts only while the page is shown, because OnDisappearing removes
            // it. Reload requests sent while the page is hidden are therefore not acted on.
            try
            {
                // Listen for reload page calls
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // The flag is cleared before the rebuild is queued, so ValueChanged and
                    // SelectedIndexChanged events raised while controls are refilled do not write
                    // anything back. buildPage sets the flag again when it finishes.
                    loadCompleted = false;
                    // The handler runs on whichever thread sent the message, and rebuilding
                    // touches controls, so the work is moved to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        buildPage();
                    });
                });
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Removal matches on this page, the message name and the <object, object> types,
                // so these must stay identical to the ones used in OnAppearing.
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                // Layout is recomputed only when the size really differs from the stored one. For
                // example, a first call with 400 x 800 differs from the -1 x -1 seed, so it is
                // stored and the portrait branch is chosen.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;

                    // UpdateLayout reads the width and height fields, so they must be assigned
                    // before this call.
                    UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Private Support Methods

        /// <summary>
        /// Update the page layout (based on orientation)
        /// </summary>
        private void UpdateLayout()
        {
            // Landscape means width strictly greater than height. A square size, or the -1 x -1
            // seed, takes the portrait branch. The results go into view-model properties rather
            // than straight onto controls.
            try
            {
                // Determine the ViewModel
                BaseViewModel viewModel = (BaseViewModel)BindingContext;

                // Update the layout
                if (width > height)
                {
                    // Update the Column Widths
                    viewModel.NameColumnWidth = 200;
                    viewModel.ValueColumnWidth = 100;

                    // Update the Column Alignments
                    viewModel.ValueColumnHorizontalTextAlignment = "Start";
                }
                else
                {
                    // Update the Column Widths
                    viewModel.NameColumnWidth = 115;
                    // Portrait narrows the name column from 200 to 115 and the value column from
                    // 100 to 50, and centres the value text in the narrower column.
                    viewModel.ValueColumnWidth = 50;

                    // Update the Column Alignments
                    viewModel.ValueColumnHorizontalTextAlignment = "Center";
                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Build this page
        /// </summary>
        public void buildPage()
        {
            // Each numeric setting follows one pattern. If Min and Max are both 255, the control
            // is hidden. If Min equals Max, the stored value is shown but the control is disabled
            // and its range is left untouched. Otherwise the range comes from the limits. This
            // method only ever sets IsVisible and IsEnabled to false, so a control hidden or
            // locked by one build stays that way after a reload, even if the limits change.
            try
            {
                // Idle Valve Control Target RPM
                if (App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMin == 255 && App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMax == 255)
                {
                    // The control is hidden only when both limits are 255; a single bound of 255
                    // is treated as an ordinary limit.
                    this.idleControlRPMNumericUpDown.IsVisible = false;
                }
                else
                {
                    // The display value is the stored RPM times 100, so a stored 8 shows as 800.
                    // The change handler divides by 100 to get back to the stored value.
                    this.idleControlRPMNumericUpDown.Value = (App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM * 100);

                    // Equal limits leave only one legal value, so the control shows it read-only.
                    if (App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMin == App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMax)
                        this.idleControlRPMNumericUpDown.IsEnabled = false;
                    else
                    {
                        this.idleControlRPMNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMin;
                        this.idleControlRPMNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMax;
                    }
                }

                // Idle Valve Control Start Percentage
                if (App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMin == 255 && App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMax == 255)
                {
                    this.idleControlStartPercentageNumericUpDown.IsVisible = false;
                }
                else
                {
                    // Start percentage, both response times and both duty limits are shown in
                    // stored units with no scaling, so their values and limits pass between device
                    // and control unchanged.
                    this.idleControlStartPercentageNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage;

                    if (App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMin == App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMax)
                        this.idleControlStartPercentageNumericUpDown.IsEnabled = false;
                    else
                    {
                        this.idleControlStartPercentageNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMin;
                        this.idleControlStartPercentageNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMax;
                    }
                }

                // Idle Valve Control Response Time Up
                if (App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMin == 255 && App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMax == 255)
                {
                    this.idleControlResponseTimeUpNumericUpDown.IsVisible = false;
                }
                else
                {
                    this.idleControlResponseTimeUpNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime;

                    if (App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMin == App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMax)
                    {
                        this.idleControlResponseTimeUpNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        this.idleControlResponseTimeUpNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMin;
                        this.idleControlResponseTimeUpNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMax;
                    }
                }

                // Idle Valve Control Response Time Down
                if (App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMin == 255 && App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMax == 255)
                {
                    this.idleControlResponseTimeDownNumericUpDown.IsVisible = false;
                }
                else
                {
                    this.idleControlResponseTimeDownNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime;

                    if (App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMin == App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMax)
                    {
                        this.idleControlResponseTimeDownNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        this.idleControlResponseTimeDownNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMin;
                        this.idleControlResponseTimeDownNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMax;
                    }
                }

                // Idle Control Min Close Duty Cycle
                if (App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMin == 255 && App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMax == 255)
                {
                    this.idleControlLowLimitDutyCycleNumericUpDown.IsVisible = false;
                }
                else
                {
                    this.idleControlLowLimitDutyCycleNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty;

                    if (App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMin == App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMax)
                        this.idleControlLowLimitDutyCycleNumericUpDown.IsEnabled = false;
                    else
                    {
                        this.idleControlLowLimitDutyCycleNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMin;
                        this.idleControlLowLimitDutyCycleNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMax;
                    }
                }

                // Idle Control Max Open Duty Cycle
                if (App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMin == 255 && App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMax == 255)
                {
                    this.idleControlHighLimitDutyCycleNumericUpDown.IsVisible = false;
                }
                else
                {
                    this.idleControlHighLimitDutyCycleNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty;

                    if (App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMin == App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMax)
                        this.idleControlHighLimitDutyCycleNumericUpDown.IsEnabled = false;
                    else
                    {
                        this.idleControlHighLimitDutyCycleNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMin;
                        this.idleControlHighLimitDutyCycleNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMax;
                    }
                }

                // Idle Control Active TPS Cut Off
                if (App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMin == 255 && App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMax == 255)
                {
                    this.idleControlTPSIdleCutOffNumericUpDown.IsVisible = false;
                }
                else
                {
                    // The stored TPS value is divided by 2.55 and rounded to the nearest integer,
                    // so 255 shows as 100 and 51 shows as 20. A stored 13 gives 5.098, which shows
                    // as 5.
                    this.idleControlTPSIdleCutOffNumericUpDown.Value = Convert.ToInt32(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.IdleActiveTPS / 2.55));

                    if (App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMin == App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMax)
                        this.idleControlTPSIdleCutOffNumericUpDown.IsEnabled = false;
                    else
                    {
                        // The limits are converted the same way and rounded with Math.Round, so
                        // limits of 0 and 255 become a range of 0 to 100.
                        this.idleControlTPSIdleCutOffNumericUpDown.Minimum = Math.Round(App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMin / 2.55);
                        this.idleControlTPSIdleCutOffNumericUpDown.Maximum = Math.Round(App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMax / 2.55);
                    }
                }

                // Idle Control Driver Output 1
                if (App.SharedConnectedDevice.SetupTableData.IdlePin1Index > 0)
                {
                    // A positive pin index is passed to DeviceHelper along with the label it fills
                    // in. An index of zero or below hides the label instead, and the same rule
                    // applies to output 2 below.
                    MyApp.Helpers.DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.IdlePin1Index, idleControlDriverOutput1ValueLabel);
                }
                else
                {
                    this.idleControlDriverOutput1ValueLabel.IsVisible = false;
                }

                // Idle Control Driver Output 2
                if (App.SharedConnectedDevice.SetupTableData.IdlePin2Index > 0)
                {
                    MyApp.Helpers.DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.IdlePin2Index, idleControlDriverOutput2ValueLabel);
                }
                else
                {
                    this.idleControlDriverOutput2ValueLabel.IsVisible = false;
                }

                // Idle Control Type
                if (App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.IdleControlTypeMax == 255)
                {
                    this.idleControlTypeComboBox.IsVisible = false;
                }
                else
                {
                    // Create the list of choices
                    List<PickerControlItem> source = new List<PickerControlItem>
                    {
                        new PickerControlItem((short)App.ETBCIdleControlType.IAC_NOT_USED, "Not Used"),
                        new PickerControlItem((short)App.ETBCIdleControlType.IAC_SINGLE_BIPOLAR, "Idle Valve (1 Cr)"),
                        new PickerControlItem((short)App.ETBCIdleControlType.IAC_DUAL_BIPOLAR, "Duel Idle Valve (2 Cr)"),
                        new PickerControlItem((short)App.ETBCIdleControlType.IAC_STEPPER, "Stepper Motor (1 Cr)")
                    };

                    // Filter out unsupported modes
                    foreach (PickerControlItem item in source)
                    {
                        // Bounds are inclusive: an item is kept only when Min <= ID <= Max.
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.IdleControlTypeMax)
                        {
                            // The list is rebuilt rather than edited in place. foreach keeps
                            // enumerating the original list object, so reassigning source does not
                            // disturb the loop, whereas calling Remove on the list being
                            // enumerated would throw.
                            source = source.Where(t => t.ID != item.ID).ToList<PickerControlItem>();
                        }
                    }

                    // Assign items to picker control
                    this.idleControlTypeComboBox.ItemsSource = source;
                    // The picker shows each item's Description property as its text.
                    this.idleControlTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    // Binds SelectedItem to the path ID on the page's binding context, which is
                    // the view model passed to the constructor.
                    this.idleControlTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    // Find the matching item in the source
                    var matchingItem = source.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.IdleControlType).FirstOrDefault();

                    // Set the selected item
                    if (matchingItem != null)
                    {
                        this.idleControlTypeComboBox.SelectedItem = matchingItem;
                    }
                    else
                    {
                        // If the stored type was filtered out or matches no item, the first
                        // remaining item is shown instead. The stored setting stays unchanged,
                        // because loadCompleted is still false and the handler ignores this
                        // selection. If the list is empty, FirstOrDefault returns null and nothing
                        // is selected.
                        this.idleControlTypeComboBox.SelectedItem = source.FirstOrDefault();
                    }

                    // Lock this combo box if the range is a single value
                    if (App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin == App.SharedConnectedDevice.LimitTableData.IdleControlTypeMax)
                    {
                        // The filter above already dropped every ID other than Min, so a single
                        // allowed value leaves a disabled picker with at most one item.
                        this.idleControlTypeComboBox.IsEnabled = false;
                    }
                }

                // Mark the load process as complete
                this.loadCompleted = true;
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Event Listeners

        /// <summary>
        /// Respond to the flash write tapped event
        /// </summary>
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Execute the click handler
            FlashWriteCallback();
        }

        /// <summary>
        /// Respond to the idle RPM up/down change event
        /// </summary>
        private void idleControlRPMNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // This runs only after a completed build. The display value is divided by 100 and
                // converted to an integer, so 800 becomes 8, which is stored in SetupTableData and
                // then sent. The stored field is updated before the send, so if Convert.ToByte
                // throws an OverflowException for a value above 255 or below 0, the field already
                // holds the new value, nothing is sent, and the catch reports the exception.
                if (this.loadCompleted)
                {
                    // Save the original value
                    App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM = Convert.ToInt32(this.idleControlRPMNumericUpDown.Value / 100);

                    // Send the change
                    this.ThreePartWriteCallback((byte)App.Megasquirt3Table1.Table2, (byte)App.MS3Table2.IdleControlTargetRPM, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM));
                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Respond to the idle start percentage up/down change event
        /// </summary>
        private void idleControlStartPercentageNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // Same store-then-send sequence as the RPM handler, but with no scaling. The field
                // code passed to the callback is what tells the device which setting changed, so
                // each handler's code must match its control.
                if (this.loadCompleted)
                {
                    // Save the original value
                    App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage = Convert.ToInt32(this.idleControlStartPercentageNumericUpDown.Value);

                    // Send the change
                    this.ThreePartWriteCallback((byte)App.Megasquirt3Table1.Table2, (byte)App.MS3Table2.IdleControlStartOpeningPercentage, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage));
                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Respond to the idle response time up up/down change event
        /// </summary>
        private void idleControlResponseTimeUpNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // The open response time uses the same unscaled sequence, under its own field
                // code.
                if (this.loadCompleted)
                {
                    // Save the original value
                    App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime = Convert.ToInt32(this.idleControlResponseTimeUpNumericUpDown.Value);

                    // Send the change
                    this.ThreePartWriteCallback((byte)App.Megasquirt3Table1.Table2, (byte)App.MS3Table2.IdleControlOpenResponseTime, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime));
                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Respond to the idle response time down up/down change event
        /// </summary>
        private void idleControlResponseTimeDownNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // The close response time uses the same unscaled sequence, under its own field
                // code.
                if (this.loadCompleted)
                {
                    // Save the original value
                    App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime = Convert.ToInt32(this.idleControlResponseTimeDownNumericUpDown.Value);

                    // Send the change
                    this.ThreePartWriteCallback((byte)App.Megasquirt3Table1.Table2, (byte)App.MS3Table2.IdleControlCloseResponseTime, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime));

                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Respond to the idle close duty limit up/down change event
        /// </summary>
        private void idleControlLowLimitDutyCycleNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // The low-limit control stores the minimum close duty and sends it under the
                // MinCloseDutyCycle field code.
                if (this.loadCompleted)
                {
                    // Save the original value
                    App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty = Convert.ToInt32(this.idleControlLowLimitDutyCycleNumericUpDown.Value);

                    // Send the change
                    this.ThreePartWriteCallback((byte)App.Megasquirt3Table1.Table2, (byte)App.MS3Table2.MinCloseDutyCycle, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty));

                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Respond to the idle open duty limit up/down change event
        /// </summary>
        private void idleControlHighLimitDutyCycleNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // The high-limit control stores the maximum open duty and sends it under the
                // MaxOpenDutyCycle field code.
                if (this.loadCompleted)
                {
                    // Save the original value
                    App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty = Convert.ToInt32(this.idleControlHighLimitDutyCycleNumericUpDown.Value);

                    // Send the change
                    this.ThreePartWriteCallback((byte)App.Megasquirt3Table1.Table2, (byte)App.MS3Table2.MaxOpenDutyCycle, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty));
                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Respond to the idle TPS cut off up/down change event
        /// </summary>
        private void idleControlTPSIdleCutOffNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // Reverses the display conversion from buildPage: the percentage is multiplied by
                // 2.55 and rounded to the nearest integer, so 20 gives about 51, which becomes 51.
                // Percentage steps are coarser than stored units: a stored 12 shows as 5 (4.7
                // rounded), and writing 5 back stores 13 (about 12.75 rounded).
                if (this.loadCompleted)
                {
                    // Save the original value
                    App.SharedConnectedDevice.SetupTableData.IdleActiveTPS = Convert.ToInt32(Convert.ToDouble(this.idleControlTPSIdleCutOffNumericUpDown.Value * 2.55));

                    // Send the change
                    this.ThreePartWriteCallback((byte)App.Megasquirt3Table1.Table2, (byte)App.MS3Table2.ActiveTPS, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.IdleActiveTPS));

                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Respond to the idle type value selection change event
        /// </summary>
        private void idleControlTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.loadCompleted)
                {
                    // When Cancel restores the old item, that restore raises this event again with
                    // handleSelection false. The nested call skips the prompt and only sets the
                    // flag back to true; without the flag, the restore would prompt a second time.
                    if (this.handleSelection)
                    {
                        // The alert is awaited inside a posted callback, so this handler returns
                        // at once, and the handleSelection = true line below runs before the user
                        // answers.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Prompt for a change warning
                            bool isValid = await this.DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel");

                            // On OK, the item now selected is stored as the idle control type and
                            // sent to the device. On Cancel, nothing is written; the picker is
                            // reset to the item matching SetupTableData.IdleControlType, which
                            // still holds the previous setting because only the OK path changes
                            // it.
                            if (isValid)
                            {
                                // Gather the selected setting
                                PickerControlItem idleControlType = (PickerControlItem)this.idleControlTypeComboBox.SelectedItem;

                                // Save the change
                                App.SharedConnectedDevice.SetupTableData.IdleControlType = idleControlType.ID;

                                // Send the change
                                this.ThreePartWriteCallback((byte)App.Megasquirt3Table1.Table2, (byte)App.MS3Table2.IdleControlType, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlType);
                            }
                            else
                            {
                                // Reset the handling flag
                                this.handleSelection = false;

                                // Determine the item list
                                var itemList = ((List<PickerControlItem>)this.idleControlTypeComboBox.ItemsSource);

                                // Restore the value
                                this.idleControlTypeComboBox.SelectedItem = itemList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.IdleControlType).FirstOrDefault();
                            }
                        });
                    }

                    // Reset the flag
                    this.handleSelection = true;
                }
            }
            catch (Exception ex)
            {
                // Error Notification
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion

    }
}
