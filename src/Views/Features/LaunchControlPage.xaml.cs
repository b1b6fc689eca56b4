/*
 * Shows the connected device's launch-control settings and writes user edits back to it. buildPage
 * reads the limit and setup tables on App.SharedConnectedDevice and uses them to decide whether
 * each control is hidden, disabled or given a range, and what value it shows. Each change handler
 * copies the new value into the setup table and passes it to the three-part write callback.
 * loadCompleted is false while buildPage is assigning values, so change events raised by that
 * assignment send nothing. The flag is cleared again by a "ReloadPage" message, and failures
 * anywhere are reported through Crashes.TrackError rather than thrown.
 */
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using MyApp.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LaunchControlPage : ContentPage
    {
        /// <summary>
        /// Last page size seen; OnSizeAllocated compares against these to skip calls where the size
        /// did not change.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// Gates every write handler and is set only at the very end of buildPage, so if buildPage
        /// throws, edits on the page are never written.
        /// </summary>
        bool loadCompleted = false;
        Action FlashWriteCallback = null;
        Action<byte, byte, byte> ThreePartWriteCallback = null;

        /// <summary>
        /// BindingContext must be a BaseViewModel, because UpdateLayout casts it and sets column
        /// widths on it.
        /// </summary>
        public LaunchControlPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;

                // Before layout, Xamarin.Forms reports Width and Height as -1, so the first
                // UpdateLayout call takes the portrait branch.
                width = this.Width;
                height = this.Height;

                BindingContext = vm;

                // Must run after BindingContext is assigned, since UpdateLayout reads it.
                UpdateLayout();

                // Queued rather than called directly, so the controls are filled after the
                // constructor returns.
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
                // Subscribed only while the page is visible. Clearing loadCompleted before
                // rebuilding stops the refreshed values from being echoed back to the device as
                // writes.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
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
                // Pairs with the subscription in OnAppearing so that repeated appearances do not
                // stack handlers and a hidden page does not rebuild.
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

                // has the size really changed? there are a couple of application events that can cause false positives.
                if (this.width != width || this.height != height)
                {
                    // Stored before UpdateLayout because UpdateLayout reads these fields.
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

                // A wider-than-tall page counts as landscape. For example, 800x480 gives columns
                // of 200 and 100 with Start alignment, while 480x800, or equal sides, gives 115
                // and 50 with Center.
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
                #region Build Launch Control RPM limiter

                // When both limits are 255, the control is hidden and its value is left unset.
                if (App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMin == 255.0 && App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMax == 255.0)
                {
                    launchControlRPMLimiterNumericUpDown.IsVisible = false;
                }
                else
                {
                    // When the minimum equals the maximum, the control is disabled and no range is
                    // applied, but it still shows the current value.
                    if (App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMin == App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMax)
                    {
                        launchControlRPMLimiterNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        launchControlRPMLimiterNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMin;
                        launchControlRPMLimiterNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMax;
                    }

                    // The setup table holds this value in hundreds; a stored 45 is shown as 4500.
                    // The change handler divides by 100 to reverse this.
                    launchControlRPMLimiterNumericUpDown.Value = (App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter * 100);
                }

                #endregion Build Launch Control RPM limiter

                #region Build Launch Control Timing

                if (App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin == 255.0 && App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax == 255.0)
                {
                    launchControlTimingNumericUpDown.IsVisible = false;
                }
                else
                {
                    if (App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin == App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax)
                    {
                        launchControlTimingNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        launchControlTimingNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin;
                        launchControlTimingNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax;
                    }

                    // When the limits are exactly 0 to 30, the stored value is shown unchanged.
                    // Otherwise 30 is subtracted, so a stored 40 shows as 10. The timing change
                    // handler uses the same test to add the 30 back.
                    if (App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin == 0.0 && App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax == 30.0)
                    {
                        launchControlTimingNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LaunchControlTiming;
                    }
                    else
                    {
                        launchControlTimingNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LaunchControlTiming - 30.0;
                    }
                }

                #endregion Build Launch Control Timing

                #region Build Launch Control Fuel Enrichment

                if (App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMin == 255.0 && App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMax == 255.0)
                {
                    launchControlFuelEnrichmentNumericUpDown.IsVisible = false;
                }
                else
                {
                    if (App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMin == App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMax)
                    {
                        launchControlFuelEnrichmentNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        launchControlFuelEnrichmentNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMin;
                        launchControlFuelEnrichmentNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMax;
                    }

                    launchControlFuelEnrichmentNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment;
                }

                #endregion Build Launch Control Fuel Enrichment

                #region Build Launch Recover Delay

                if (App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMin == 255.0 && App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMax == 255.0)
                {
                    LaunchRecoverDelayNumericUpDown.IsVisible = false;
                }
                else
                {
                    if (App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMin == App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMax)
                    {
                        LaunchRecoverDelayNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        LaunchRecoverDelayNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMin;
                        LaunchRecoverDelayNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMax;
                    }

                    // The stored value is converted to double because the control's Value is a
                    // double.
                    LaunchRecoverDelayNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay);
                }

                #endregion Build Launch Recover Delay

                #region Build Launch De-activation Type

                if (App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMin == 255.0 && App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMax == 255.0)
                {
                    launchDeativationTypeComboBox.IsVisible = false;
                }
                else
                {
                    // Candidate options keyed by the ID sent to the device; only IDs inside the
                    // limit range are kept.
                    var pickerItemsSource = new List<PickerControlItem>();
                    pickerItemsSource.Add(new PickerControlItem(0, "Clutch"));
                    pickerItemsSource.Add(new PickerControlItem(1, "TPS 90 %"));

                    // The foreach keeps enumerating the original list, because reassigning
                    // pickerItemsSource does not change the enumerator. This lets items be dropped
                    // during the loop. For example, limits of 0 and 0 leave only Clutch.
                    foreach(var item in pickerItemsSource)
                    {
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMax)
                        {
                            pickerItemsSource = pickerItemsSource.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    launchDeativationTypeComboBox.ItemsSource = pickerItemsSource;
                    launchDeativationTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    launchDeativationTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    // Selects the option whose ID matches the stored type, or falls back to the
                    // first remaining option. If every option was filtered out, SelectedItem
                    // becomes null.
                    var getCurrentPickerValue = pickerItemsSource.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType).FirstOrDefault();

                    if (getCurrentPickerValue != null)
                    {
                        // Setting SelectedItem raises SelectedIndexChanged, but loadCompleted is
                        // still false, so no write is sent.
                        launchDeativationTypeComboBox.SelectedItem = getCurrentPickerValue;
                    }
                    else
                    {
                        launchDeativationTypeComboBox.SelectedItem = pickerItemsSource.FirstOrDefault();
                    }

                    // Disabled after the selection is made, so the single allowed option is still
                    // shown.
                    if (App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMin == App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMax)
                    {
                        launchDeativationTypeComboBox.IsEnabled = false;
                    }
                }

                #endregion Build Launch De-activation Type

                // Reached only when every section above succeeded; from this point on, edits are
                // written.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Forwards the tap to the callback supplied by the creator of the page.
            FlashWriteCallback.Invoke();
        }
        private void launchDeativationTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The selected item is a PickerControlItem built in buildPage.
                    var item = (PickerControlItem)launchDeativationTypeComboBox.SelectedItem;
                    // The setup table is updated before the write, so a later reload shows the
                    // same choice.
                    App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType = item.ID;
                    // Sends 230 and 79 with the option ID as the third byte.
                    ThreePartWriteCallback.Invoke(230, 79, (byte)App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void launchControlRPMLimiterNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Reverses the x100 display scaling. Convert.ToInt32 rounds half to even: 4550
                    // becomes 45.5 and then 46, while 4450 becomes 44.5 and then 44.
                    App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter = Convert.ToInt32(launchControlRPMLimiterNumericUpDown.Value / 100);
                    // Convert.ToByte throws for values outside 0 to 255. The catch then tracks the
                    // error, leaving the setup table updated but nothing written.
                    ThreePartWriteCallback.Invoke(230, 46, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void launchControlTimingNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Must use the same test as buildPage so that the 30 subtracted for display is
                    // added back here; a shown 10 is stored as 40.
                    if (App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin == 0.0 && App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax == 30.0)
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchControlTiming = Convert.ToInt32(launchControlTimingNumericUpDown.Value);
                    }
                    else
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchControlTiming = Convert.ToInt32(launchControlTimingNumericUpDown.Value + 30.0);
                    }

                    // Sends 230 and 47 with the stored timing as the third byte. An out-of-range
                    // byte throws and is only tracked.
                    ThreePartWriteCallback.Invoke(230, 47, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LaunchControlTiming));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void launchControlFuelEnrichmentNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The fuel enrichment value is stored as shown, with no offset or scaling,
                    // rounded to an integer.
                    App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment = Convert.ToInt32(launchControlFuelEnrichmentNumericUpDown.Value);
                    // Sends 230 and 48 with the enrichment value as the third byte.
                    ThreePartWriteCallback.Invoke(230, 48, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        private void LaunchRecoverDelayNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The recover delay is stored as shown, rounded to an integer by
                    // Convert.ToInt32.
                    App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay = Convert.ToInt32(LaunchRecoverDelayNumericUpDown.Value);
                    // Sends 230 and 161 with the delay as the third byte. As in the other
                    // handlers, a value outside the byte range throws before the write and is only
                    // tracked.
                    ThreePartWriteCallback.Invoke(230, 161, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
