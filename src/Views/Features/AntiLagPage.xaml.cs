/*
 * Shows and edits the anti-lag settings of the connected device held in App.SharedConnectedDevice,
 * reading allowed ranges from its LimitTableData and current values from its SetupTableData.
 * buildPage fills the controls. It hides any field whose minimum and maximum limits are both 255
 * and disables any field whose minimum equals its maximum. It runs once from the constructor and
 * again on each "ReloadPage" message received while the page is shown. Control event handlers
 * convert the displayed value back to the stored form, update SetupTableData and send it through
 * the three-byte write callback supplied by the caller. The loadCompleted flag keeps those
 * handlers from writing while values are being filled in, and UpdateLayout sets column widths on
 * the view model for landscape or portrait.
 */
using Microsoft.AppCenter.Crashes;
using MyApp.Helpers;
using MyApp.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AntiLagPage : ContentPage
    {
        /// <summary>
        /// Last size seen, so OnSizeAllocated only recalculates the layout when the size actually
        /// changes.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// False until buildPage finishes; every change handler checks it, so values assigned while
        /// building are not written back to the device. If buildPage throws part-way, it stays
        /// false and edits are ignored until a later build succeeds.
        /// </summary>
        bool loadCompleted = false;
        /// <summary>
        /// Cleared only just before the checkbox is reverted after a cancelled confirmation, so the
        /// CheckedChanged raised by that revert skips the dialog; the handler sets it back to true
        /// right after.
        /// </summary>
        bool handleSelection = true;
        /// <summary>
        /// Supplied by whoever creates the page and invoked when the flash-write control is tapped.
        /// </summary>
        Action FlashWriteCallback;
        /// <summary>
        /// Supplied by the creator; each setting change calls it with a constant first byte, a
        /// second byte that differs per setting, and the new value as the third byte.
        /// </summary>
        Action<byte, byte, byte> ThreePartWriteCallback;

        public AntiLagPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                // Must run before anything touches the named controls used by buildPage and the
                // handlers.
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                width = this.Width;
                height = this.Height;
                // The binding context must be set before UpdateLayout, which casts it to
                // BaseViewModel; without it the cast yields null and the resulting exception is
                // only logged.
                this.BindingContext = vm;
                // Width and Height were read before the page was laid out; when they are equal,
                // UpdateLayout takes the portrait branch, and OnSizeAllocated corrects it once a
                // real size arrives.
                UpdateLayout();

                // Posted to the main thread so building runs after the constructor returns rather
                // than inside it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                // A failure while constructing is reported to App Center and swallowed, so the
                // page still opens, possibly with controls left unfilled.
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Each appearance subscribes and OnDisappearing unsubscribes, so the page reacts
                // to reloads only while shown. The handler clears loadCompleted first so that the
                // value assignments in buildPage do not trigger device writes.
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
                // Matches the subscription in OnAppearing; without it the page would still receive
                // reload messages while hidden.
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
                // Size allocation can repeat with the same size; the comparison keeps those calls
                // from reassigning view-model properties.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    this.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Chooses column widths and value alignment from the page shape: width greater than height
        /// counts as landscape (200 and 100, text at Start), anything else, including a square
        /// size, as portrait (115 and 50, centred).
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
        /// Fills every anti-lag control from the device tables. It does not clear loadCompleted
        /// itself; a caller that rebuilds must clear it first, as the ReloadPage handler does, or
        /// the value assignments below are written back to the device.
        /// </summary>
        public void buildPage()
        {
            try
            {
                // Reset first so a hidden section does not keep a checked state from a previous
                // build; loadCompleted is false here, so any CheckedChanged this raises does
                // nothing.
                antiLagEnabledCheckbox.IsChecked = false;

                // Both limits at 255 hide the anti-lag section; the same 255-pair test is repeated
                // for each field below.
                if (App.SharedConnectedDevice.LimitTableData.AntiLagMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagMax == 255)
                {
                    antiLagEnabledCheckbox.IsVisible = false;
                    antiLagTPSCutNumericUpDown.IsVisible = false;
                    antiLagMapVacuumFuelCutOffNumericUpDown.IsVisible = false;
                    antiLagSparkTimingNumericUpDown.IsVisible = false;
                    antiLagFuelEnrichmentNumericUpDown.IsVisible = false;
                    antiLagDriverOutputValueLabel.IsVisible = false;
                }
                else
                {
                    antiLagEnabledCheckbox.IsChecked = App.SharedConnectedDevice.SetupTableData.AntiLag;
                    // Equal minimum and maximum leave the setting fixed, so the checkbox stays
                    // visible but cannot be changed; each field below follows the same rule.
                    if (App.SharedConnectedDevice.LimitTableData.AntiLagMin == App.SharedConnectedDevice.LimitTableData.AntiLagMax)
                    {
                        antiLagEnabledCheckbox.IsEnabled = false;
                    }

                    // Field visibility starts from the loaded enabled state; the per-field limit
                    // checks that follow can still hide individual fields.
                    if (antiLagEnabledCheckbox.IsChecked == true)
                    {
                        antilagMinRPMNumericUpDown.IsVisible = true;
                        antiLagTPSCutNumericUpDown.IsVisible = true;
                        antiLagMapVacuumFuelCutOffNumericUpDown.IsVisible = true;
                        antiLagSparkTimingNumericUpDown.IsVisible = true;
                        antiLagFuelEnrichmentNumericUpDown.IsVisible = true;
                    }
                    else
                    {
                        antilagMinRPMNumericUpDown.IsVisible = false;
                        antiLagTPSCutNumericUpDown.IsVisible = false;
                        antiLagMapVacuumFuelCutOffNumericUpDown.IsVisible = false;
                        antiLagSparkTimingNumericUpDown.IsVisible = false;
                        antiLagFuelEnrichmentNumericUpDown.IsVisible = false;
                        antiLagDriverOutputValueLabel.IsVisible = false;
                    }


                    if (App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMax == 255)
                    {
                        antilagMinRPMNumericUpDown.IsVisible = false;
                    }
                    else
                    {
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin == App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMax)
                        {
                            antilagMinRPMNumericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            antilagMinRPMNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin;
                            antilagMinRPMNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMax;
                        }
                        // The stored value is shown multiplied by 100: a stored 35 appears as
                        // 3500, and the change handler divides by 100 before writing.
                        antilagMinRPMNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM * 100;
                    }

                    if (App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMax == 255)
                    {
                        antiLagTPSCutNumericUpDown.IsVisible = false;
                    }
                    else
                    {
                        // The stored value is divided by 2.55 for display and rounded by
                        // Convert.ToInt32, so a stored 51 shows as 20. The limits get the same
                        // scaling through Math.Round, and the change handler multiplies by 2.55
                        // before writing.
                        antiLagTPSCutNumericUpDown.Value = Convert.ToInt32(Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff / 2.55));
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin == App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMax)
                        {
                            antiLagTPSCutNumericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            antiLagTPSCutNumericUpDown.Minimum = Math.Round(App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin / 2.55);
                            antiLagTPSCutNumericUpDown.Maximum = Math.Round(App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMax / 2.55);
                        }
                    }

                    if (App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMax == 255)
                    {
                        antiLagMapVacuumFuelCutOffNumericUpDown.IsVisible = false;
                    }
                    else
                    {
                        // Displayed as the stored value divided by 100, so a stored 150 shows as
                        // 1.5; the change handler multiplies by 100 on the way back.
                        antiLagMapVacuumFuelCutOffNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff) / 100.0;
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin == App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMax)
                        {
                            antiLagMapVacuumFuelCutOffNumericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            antiLagMapVacuumFuelCutOffNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin;
                            antiLagMapVacuumFuelCutOffNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMax;
                        }
                    }

                    if (App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax == 255)
                    {
                        antiLagSparkTimingNumericUpDown.IsVisible = false;
                    }
                    else
                    {
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin == App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax)
                        {
                            antiLagSparkTimingNumericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            antiLagSparkTimingNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin;
                            antiLagSparkTimingNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax;
                        }

                        // Only an exact 0 to 30 limit range shows the stored timing unchanged. Any
                        // other range shows it shifted down by 30, so a stored 40 appears as 10
                        // and a stored 20 as -10. The change handler applies the reverse shift
                        // under the same test.
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin == 0 && App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax == 30)
                        {
                            antiLagSparkTimingNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming;

                        }
                        else
                        {
                            antiLagSparkTimingNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming - 30;
                        }
                    }

                    if (App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMax == 255)
                    {
                        antiLagFuelEnrichmentNumericUpDown.IsVisible = false;
                    }
                    else
                    {
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin == App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMax)
                        {
                            antiLagFuelEnrichmentNumericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            antiLagFuelEnrichmentNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin;
                            antiLagFuelEnrichmentNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMax;
                        }
                        // Fuel enrichment is shown and written without any scaling.
                        antiLagFuelEnrichmentNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment;
                    }

                    // A positive pin index lets DeviceHelper.DetermeGPDriverOutput fill the driver
                    // output label; zero or below hides the label instead.
                    if (App.SharedConnectedDevice.SetupTableData.AntiLagPinIndex > 0)
                    {
                        DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.AntiLagPinIndex, antiLagDriverOutputValueLabel);
                    }
                    else
                    {
                        antiLagDriverOutputValueLabel.IsVisible = false;
                    }
                }

                // Reached only when every step above succeeded; from here on, control changes are
                // written to the device.
                loadCompleted = true;
            }
            catch (Exception ex)
            {

                Crashes.TrackError(ex);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Not wrapped in try/catch like the other handlers, so an exception from the callback
            // is not logged here.
            FlashWriteCallback.Invoke();
        }

        /// <summary>
        /// Runs for user clicks and for programmatic changes, and does nothing until loadCompleted
        /// is true. For a user change it queues a confirmation dialog and then updates field
        /// visibility for the new state at once, before the answer arrives.
        /// </summary>
        private void antiLagEnabledCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    if (handleSelection == true)
                    {
                        // The dialog is awaited on the main thread after this handler has
                        // returned, so the visibility code below runs first.
                        Device.BeginInvokeOnMainThread(async () =>
                         {
                             var answer = await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel");
                             if (answer == true)
                             {
                                 // Convert.ToByte of the bool sends 1 when checked and 0 when not;
                                 // SetupTableData is updated only after the write call returns.
                                 ThreePartWriteCallback.Invoke(230, 134, Convert.ToByte(antiLagEnabledCheckbox.IsChecked));
                                 App.SharedConnectedDevice.SetupTableData.AntiLag = antiLagEnabledCheckbox.IsChecked;
                             }
                             else if (answer == false)
                             {
                                 // Reverting the checkbox raises CheckedChanged again; with
                                 // handleSelection false, that nested call skips the dialog,
                                 // restores field visibility for the old state and sets the flag
                                 // back to true.
                                 handleSelection = false;
                                 antiLagEnabledCheckbox.IsChecked = App.SharedConnectedDevice.SetupTableData.AntiLag;
                             }
                         });
                    }
                    // Restores the flag after the nested call made by a revert, so the next user
                    // change prompts again.
                    handleSelection = true;

                    // Shows each field unless both its limits are 255, mirroring the checks in
                    // buildPage; ranges and values are not reassigned here.
                    if (antiLagEnabledCheckbox.IsChecked == true)
                    {
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMax == 255)
                        {
                            antilagMinRPMNumericUpDown.IsVisible = false;
                        }
                        else
                        {
                            antilagMinRPMNumericUpDown.IsVisible = true;
                        }
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMax == 255)
                        {

                            antiLagTPSCutNumericUpDown.IsVisible = false;
                        }
                        else
                        {

                            antiLagTPSCutNumericUpDown.IsVisible = true;
                        }
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMax == 255)
                        {
                            antiLagMapVacuumFuelCutOffNumericUpDown.IsVisible = false;
                        }
                        else
                        {
                            antiLagMapVacuumFuelCutOffNumericUpDown.IsVisible = true;
                        }
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax == 255)
                        {
                            antiLagSparkTimingNumericUpDown.IsVisible = false;
                        }
                        else
                        {
                            antiLagSparkTimingNumericUpDown.IsVisible = true;
                        }
                        if (App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin == 255 && App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMax == 255)
                        {
                            antiLagFuelEnrichmentNumericUpDown.IsVisible = false;
                        }
                        else
                        {
                            antiLagFuelEnrichmentNumericUpDown.IsVisible = true;
                        }
                        if (App.SharedConnectedDevice.SetupTableData.AntiLagPinIndex > 0)
                        {
                            DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.AntiLagPinIndex, antiLagDriverOutputValueLabel);
                        }
                        else
                        {
                            antiLagDriverOutputValueLabel.IsVisible = false;
                        }
                    }
                    else
                    {
                        // With anti-lag off, every field is hidden, including the driver output
                        // label.
                        antilagMinRPMNumericUpDown.IsVisible = false;
                        antiLagTPSCutNumericUpDown.IsVisible = false;
                        antiLagMapVacuumFuelCutOffNumericUpDown.IsVisible = false; ;
                        antiLagSparkTimingNumericUpDown.IsVisible = false;
                        antiLagFuelEnrichmentNumericUpDown.IsVisible = false;
                        antiLagDriverOutputValueLabel.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Writes the displayed RPM divided by 100 and rounded by Convert.ToInt32, so 3500 becomes
        /// 35. A result above 255 makes Convert.ToByte throw after SetupTableData was already
        /// updated, and the exception is only logged.
        /// </summary>
        private void antilagMinRPMNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM = Convert.ToInt32(antilagMinRPMNumericUpDown.Value / (double)100);
                    ThreePartWriteCallback.Invoke(230, 135, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Undoes the display shift chosen in buildPage: outside the exact 0 to 30 limit range, a
        /// shown -10 is stored and sent as 20.
        /// </summary>
        private void antiLagSparkTimingNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    if (App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin == 0 && App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax == 30)
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming = Convert.ToInt32(antiLagSparkTimingNumericUpDown.Value);
                    }
                    else
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming = Convert.ToInt32(antiLagSparkTimingNumericUpDown.Value + 30);
                    }
                    // A result outside 0 to 255 makes Convert.ToByte throw after SetupTableData
                    // was set; the exception is logged and nothing is sent.
                    ThreePartWriteCallback.Invoke(230, 164, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void antiLagFuelEnrichmentNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    // Stored and sent unscaled, rounded to a whole number by Convert.ToInt32.
                    App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment = Convert.ToInt32(antiLagFuelEnrichmentNumericUpDown.Value);
                    ThreePartWriteCallback.Invoke(230, 165, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void antiLagMapVacuumFuelCutOffNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    // Multiplies back by 100, so a shown 1.5 is stored and sent as 150. A shown
                    // value above 2.55 gives more than 255, so Convert.ToByte throws and only the
                    // logging runs.
                    App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff = Convert.ToInt32(antiLagMapVacuumFuelCutOffNumericUpDown.Value * 100.0);
                    ThreePartWriteCallback.Invoke(230, 166, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void antiLagTPSCutNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == true)
                {
                    // Multiplies back by 2.55 and rounds, so a shown 20 is stored and sent as 51,
                    // and a shown 100 comes to 255, the largest value a byte holds.
                    App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff = Convert.ToInt32(antiLagTPSCutNumericUpDown.Value * 2.55);
                    ThreePartWriteCallback.Invoke(230, 167, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
