/*
 * Code-behind for a settings page that edits fuel, injection and injector-trim setup values on a
 * connected device. Each control handler scales the control's value to an integer and stores it in
 * App.SharedConnectedDevice.SetupTableData. It then sends the value through the three-byte write
 * callback supplied by whoever created the page. Column widths on the bound view model switch
 * between landscape and portrait sets whenever the page size changes. While the page is shown, a
 * "ReloadPage" message clears loadCompleted and rebuilds the page on the main thread, and every
 * handler returns without writing while loadCompleted is false. Each member wraps its body in
 * try/catch and reports exceptions through App Center Crashes instead of letting them propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using MyApp.Models;
using MyApp.ViewModels;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Features
{
    public partial class FuelAndTimingPage : ContentPage
    {
        /// <summary>
        /// Last size seen. UpdateLayout reads it to choose landscape or portrait widths, and
        /// OnSizeAllocated compares against it to skip repeat allocations of the same size.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Gate for every value-changed and selection handler: while it is false they return at
        /// once, so values put into the controls during a (re)build are not written back to the
        /// device. The reload message sets it to false before calling buildPage.
        /// </summary>
        private bool loadCompleted = false;
        /// <summary>
        /// Lets injectionTypeComboBox_SelectedIndexChanged tell a user's pick apart from its own
        /// restore after Cancel. False means the next selection event is that restore and must be
        /// swallowed.
        /// </summary>
        private bool handleSelection = true;
        private Action FlashWriteCallback;
        /// <summary>
        /// Each call passes 230 as the first byte, a per-setting code as the second and the scaled
        /// setting value as the third.
        /// </summary>
        private Action<byte, byte, byte> ThreePartWriteCallback;
        /// <summary>
        /// Invoked after the fuel calculation type has been stored and written.
        /// </summary>
        private Action BuildMenuCallback;

        /// <summary>
        /// The callbacks and view model come from the code that creates the page. vm must be a
        /// BaseViewModel, because UpdateLayout casts BindingContext to that type.
        /// </summary>
        public FuelAndTimingPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;

                // Before the first layout pass Xamarin.Forms reports Width and Height as -1. Both
                // fields therefore start at -1, and the UpdateLayout call below takes the portrait
                // branch, since -1 > -1 is false.
                width = Width;
                height = Height;

                // Set before UpdateLayout, which reads the view model back from BindingContext.
                // With the order reversed, the cast would yield null and the first property write
                // would throw into UpdateLayout's catch.
                BindingContext = vm;
                UpdateLayout();

                // Queued rather than called directly, so buildPage runs after the constructor has
                // returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                // A failure is only logged. The page is still constructed, possibly without its
                // callbacks or binding context set.
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            // The base call comes first so the platform's own appearing work is done before the
            // subscription is added.
            base.OnAppearing();
            try
            {
                // Subscribed here and removed in OnDisappearing, so reload requests reach the page
                // only while it is on screen. The sender and argument of the message are ignored.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared before the rebuild so the control updates made by buildPage do not
                    // fire device writes through the handlers.
                    loadCompleted = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Marshalled to the main thread because the message may be sent from
                        // another thread, and buildPage touches controls.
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
                // Pairs with the subscription in OnAppearing, keyed by this page and the same
                // message name.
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
                // Lets the base class lay out children before the column widths are reconsidered.
                base.OnSizeAllocated(width, height);

                // The platform may report the same size several times, so the view model is
                // touched only when the width or height actually changed. The parameters shadow
                // the fields, hence the this prefix.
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
        /// Picks the column widths and value alignment for the settings grid. Width greater than
        /// height counts as landscape: name 200, value 100, text at start. Anything else, including
        /// a square page or the -1 by -1 size before layout, uses the narrow set: 115, 50,
        /// centered. The alignment is passed to the view model as a string.
        /// </summary>
        private void UpdateLayout()
        {
            try
            {
                // Throws into the catch if BindingContext is not a BaseViewModel. It yields null,
                // and then fails on the first property write, if no context has been set.
                var vm = (BaseViewModel)BindingContext;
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
        /// Shows the first value per-injector trim controls and hides the rest. For example, 3
        /// shows injectors 1 to 3 and hides 4 to 8, and 0 hides all eight along with the reset
        /// button.
        /// </summary>
        public void SetInjectorTrimUI(int value)
        {
            try
            {
                // Made visible up front so that only case 0 has to hide it. A value outside 0 to 8
                // matches no case: the button becomes visible, and the per-injector controls keep
                // whatever visibility they had before.
                resetTrimCountButton.IsVisible = true;

                switch (value)
                {
                    case 0:
                        {
                            resetTrimCountButton.IsVisible = false;
                            injectorTrimInj1CountNumericUpDown.IsVisible = false;
                            injectorTrimInj2CountNumericUpDown.IsVisible = false;
                            injectorTrimInj3CountNumericUpDown.IsVisible = false;
                            injectorTrimInj4CountNumericUpDown.IsVisible = false;
                            injectorTrimInj5CountNumericUpDown.IsVisible = false;
                            injectorTrimInj6CountNumericUpDown.IsVisible = false;
                            injectorTrimInj7CountNumericUpDown.IsVisible = false;
                            injectorTrimInj8CountNumericUpDown.IsVisible = false;
                            break;
                        }
                    case 1:
                        {
                            injectorTrimInj1CountNumericUpDown.IsVisible = true;
                            injectorTrimInj2CountNumericUpDown.IsVisible = false;
                            injectorTrimInj3CountNumericUpDown.IsVisible = false;
                            injectorTrimInj4CountNumericUpDown.IsVisible = false;
                            injectorTrimInj5CountNumericUpDown.IsVisible = false;
                            injectorTrimInj6CountNumericUpDown.IsVisible = false;
                            injectorTrimInj7CountNumericUpDown.IsVisible = false;
                            injectorTrimInj8CountNumericUpDown.IsVisible = false;
                            break;
                        }
                    case 2:
                        {
                            injectorTrimInj1CountNumericUpDown.IsVisible = true;
                            injectorTrimInj2CountNumericUpDown.IsVisible = true;
                            injectorTrimInj3CountNumericUpDown.IsVisible = false;
                            injectorTrimInj4CountNumericUpDown.IsVisible = false;
                            injectorTrimInj5CountNumericUpDown.IsVisible = false;
                            injectorTrimInj6CountNumericUpDown.IsVisible = false;
                            injectorTrimInj7CountNumericUpDown.IsVisible = false;
                            injectorTrimInj8CountNumericUpDown.IsVisible = false;
                            break;
                        }
                    case 3:
                        {
                            injectorTrimInj1CountNumericUpDown.IsVisible = true;
                            injectorTrimInj2CountNumericUpDown.IsVisible = true;
                            injectorTrimInj3CountNumericUpDown.IsVisible = true;
                            injectorTrimInj4CountNumericUpDown.IsVisible = false;
                            injectorTrimInj5CountNumericUpDown.IsVisible = false;
                            injectorTrimInj6CountNumericUpDown.IsVisible = false;
                            injectorTrimInj7CountNumericUpDown.IsVisible = false;
                            injectorTrimInj8CountNumericUpDown.IsVisible = false;
                            break;
                        }
                    case 4:
                        {
                            injectorTrimInj1CountNumericUpDown.IsVisible = true;
                            injectorTrimInj2CountNumericUpDown.IsVisible = true;
                            injectorTrimInj3CountNumericUpDown.IsVisible = true;
                            injectorTrimInj4CountNumericUpDown.IsVisible = true;
                            injectorTrimInj5CountNumericUpDown.IsVisible = false;
                            injectorTrimInj6CountNumericUpDown.IsVisible = false;
                            injectorTrimInj7CountNumericUpDown.IsVisible = false;
                            injectorTrimInj8CountNumericUpDown.IsVisible = false;
                            break;
                        }
                    case 5:
                        {
                            injectorTrimInj1CountNumericUpDown.IsVisible = true;
                            injectorTrimInj2CountNumericUpDown.IsVisible = true;
                            injectorTrimInj3CountNumericUpDown.IsVisible = true;
                            injectorTrimInj4CountNumericUpDown.IsVisible = true;
                            injectorTrimInj5CountNumericUpDown.IsVisible = true;
                            injectorTrimInj6CountNumericUpDown.IsVisible = false;
                            injectorTrimInj7CountNumericUpDown.IsVisible = false;
                            injectorTrimInj8CountNumericUpDown.IsVisible = false;
                            break;
                        }
                    case 6:
                        {
                            injectorTrimInj1CountNumericUpDown.IsVisible = true;
                            injectorTrimInj2CountNumericUpDown.IsVisible = true;
                            injectorTrimInj3CountNumericUpDown.IsVisible = true;
                            injectorTrimInj4CountNumericUpDown.IsVisible = true;
                            injectorTrimInj5CountNumericUpDown.IsVisible = true;
                            injectorTrimInj6CountNumericUpDown.IsVisible = true;
                            injectorTrimInj7CountNumericUpDown.IsVisible = false;
                            injectorTrimInj8CountNumericUpDown.IsVisible = false;
                            break;
                        }
                    case 7:
                        {
                            injectorTrimInj1CountNumericUpDown.IsVisible = true;
                            injectorTrimInj2CountNumericUpDown.IsVisible = true;
                            injectorTrimInj3CountNumericUpDown.IsVisible = true;
                            injectorTrimInj4CountNumericUpDown.IsVisible = true;
                            injectorTrimInj5CountNumericUpDown.IsVisible = true;
                            injectorTrimInj6CountNumericUpDown.IsVisible = true;
                            injectorTrimInj7CountNumericUpDown.IsVisible = true;
                            injectorTrimInj8CountNumericUpDown.IsVisible = false;
                            break;
                        }
                    case 8:
                        {
                            injectorTrimInj1CountNumericUpDown.IsVisible = true;
                            injectorTrimInj2CountNumericUpDown.IsVisible = true;
                            injectorTrimInj3CountNumericUpDown.IsVisible = true;
                            injectorTrimInj4CountNumericUpDown.IsVisible = true;
                            injectorTrimInj5CountNumericUpDown.IsVisible = true;
                            injectorTrimInj6CountNumericUpDown.IsVisible = true;
                            injectorTrimInj7CountNumericUpDown.IsVisible = true;
                            injectorTrimInj8CountNumericUpDown.IsVisible = true;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sets all eight trim controls to 100 and writes each one in order, injector codes 145
        /// through 152. Injectors whose controls are currently hidden are included.
        /// </summary>
        void resetAllTrimCountsButton_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // 100 doubled gives 200, which fits in the byte sent below. If any step throws,
                // the injectors after it are neither stored nor sent.
                injectorTrimInj1CountNumericUpDown.Value = 100;
                App.SharedConnectedDevice.SetupTableData.INJ1TrimValue = Convert.ToInt32(injectorTrimInj1CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 145, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ1TrimValue));

                injectorTrimInj2CountNumericUpDown.Value = 100;
                App.SharedConnectedDevice.SetupTableData.INJ2TrimValue = Convert.ToInt32(injectorTrimInj2CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 146, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ2TrimValue));

                injectorTrimInj3CountNumericUpDown.Value = 100;
                App.SharedConnectedDevice.SetupTableData.INJ3TrimValue = Convert.ToInt32(injectorTrimInj3CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 147, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ3TrimValue));

                injectorTrimInj4CountNumericUpDown.Value = 100;
                App.SharedConnectedDevice.SetupTableData.INJ4TrimValue = Convert.ToInt32(injectorTrimInj4CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 148, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ4TrimValue));

                injectorTrimInj5CountNumericUpDown.Value = 100;
                App.SharedConnectedDevice.SetupTableData.INJ5TrimValue = Convert.ToInt32(injectorTrimInj5CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 149, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ5TrimValue));

                injectorTrimInj6CountNumericUpDown.Value = 100;
                App.SharedConnectedDevice.SetupTableData.INJ6TrimValue = Convert.ToInt32(injectorTrimInj6CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 150, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ6TrimValue));

                injectorTrimInj7CountNumericUpDown.Value = 100;
                App.SharedConnectedDevice.SetupTableData.INJ7TrimValue = Convert.ToInt32(injectorTrimInj7CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 151, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ7TrimValue));

                injectorTrimInj8CountNumericUpDown.Value = 100;
                App.SharedConnectedDevice.SetupTableData.INJ8TrimValue = Convert.ToInt32(injectorTrimInj8CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 152, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ8TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Maximum fueling is sent under code 42.
        /// </summary>
        void fuelMaximumFuelingNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Stored in tenths: 12.5 on the control becomes 125. Convert.ToInt32 rounds to the
                // nearest integer, sending halves to the even one. Convert.ToByte throws
                // OverflowException for anything outside 0 to 255, i.e. control values above 25.5;
                // the catch logs it after the model field below has already been assigned.
                App.SharedConnectedDevice.SetupTableData.MaxInjectionTime = Convert.ToInt32(fuelMaximumFuelingNumericUpDown.Value * 10);
                ThreePartWriteCallback(230, 42, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MaxInjectionTime));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void fuelVacuumFuelCutOffNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Scaled by 100: 0.85 becomes 85. Control values above 2.55 give more than 255 and
                // cannot be converted to a byte.
                App.SharedConnectedDevice.SetupTableData.FuelCutVacuum = Convert.ToInt32(fuelVacuumFuelCutOffNumericUpDown.Value * 100);
                ThreePartWriteCallback(230, 16, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelCutVacuum));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void fuelRPMFuelCutOffNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Sent in hundreds of RPM: 6500 becomes 65, and 6550 becomes 65.5, which
                // Convert.ToInt32 rounds to the even 66. The largest value that fits the byte is
                // 255, about 25500 RPM.
                App.SharedConnectedDevice.SetupTableData.FuelCutRPM = Convert.ToInt32(fuelRPMFuelCutOffNumericUpDown.Value / 100);
                ThreePartWriteCallback(230, 15, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelCutRPM));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void fuelCutTPSNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Maps a percentage onto 0 to 255: 100 gives 255, and 40 gives 102 once rounded.
                App.SharedConnectedDevice.SetupTableData.FuelCutTPS = Convert.ToInt32(fuelCutTPSNumericUpDown.Value * 2.55);
                ThreePartWriteCallback(230, 107, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelCutTPS));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void fuelInjectionSyncToothNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Sent unscaled under code 71. A fractional control value is rounded to the
                // nearest integer.
                App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth = Convert.ToInt32(fuelInjectionSyncToothNumericUpDown.Value);
                ThreePartWriteCallback(230, 71, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void fuelTPSGainNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Sent unscaled under code 76, rounded like the sync tooth.
                App.SharedConnectedDevice.SetupTableData.TPSGain = Convert.ToInt32(fuelTPSGainNumericUpDown.Value);
                ThreePartWriteCallback(230, 76, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.TPSGain));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void fuelCalculationTypeComboBox_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // The item's ID, not the picker index, is what gets stored and sent. If nothing is
                // selected, selectedItem is null and reading ID throws into the catch.
                PickerControlItem selectedItem = (PickerControlItem)fuelCalculationTypeComboBox.SelectedItem;
                App.SharedConnectedDevice.SetupTableData.FuelTuningMode = selectedItem.ID;
                ThreePartWriteCallback(230, 59, (byte)App.SharedConnectedDevice.SetupTableData.FuelTuningMode);
                // Runs only after the model and device both hold the new mode, so whatever the
                // callback builds already sees it.
                BuildMenuCallback();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectionTypeComboBox_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // A true flag marks a user change, which is confirmed before writing. A false flag
                // marks the event raised by the Cancel branch's restore below; that event is
                // swallowed and the flag reset to true.
                if (handleSelection)
                {
                    // The alert is awaited on the main thread after this handler has already
                    // returned, so the picker shows the new choice while the question is open.
                    // Exceptions raised inside this async lambda are outside the surrounding try
                    // block.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel"))
                        {
                            // Reads the selection when OK is tapped, not when the event fired, and
                            // sends its ID under code 72.
                            PickerControlItem selectedItem = (PickerControlItem)injectionTypeComboBox.SelectedItem;
                            App.SharedConnectedDevice.SetupTableData.InjectionType = selectedItem.ID;
                            ThreePartWriteCallback(230, 72, (byte)App.SharedConnectedDevice.SetupTableData.InjectionType);
                        }
                        else
                        {
                            // Set before SelectedItem is changed, because that assignment raises
                            // this handler again and the flag makes the second call skip the
                            // prompt.
                            handleSelection = false;
                            var items = (List<PickerControlItem>)injectionTypeComboBox.ItemsSource;
                            // Restores the item whose ID matches the value still held in
                            // SetupTableData. FirstOrDefault yields null when no item matches,
                            // leaving the picker with no selection.
                            injectionTypeComboBox.SelectedItem = items.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.InjectionType).FirstOrDefault();
                        }
                    });
                }
                else
                {
                    handleSelection = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void throttleSelectionTypeComboBox_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Same pattern as the fuel calculation type, sent under code 63, but without a
                // menu rebuild or a confirmation prompt.
                PickerControlItem selectedItem = (PickerControlItem)throttleSelectionTypeComboBox.SelectedItem;
                App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType = selectedItem.ID;
                ThreePartWriteCallback(230, 63, (byte)App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimCountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Writes the count under code 153, then shows that many per-injector controls
                // through SetInjectorTrimUI. A count of 5, for instance, leaves injectors 6 to 8
                // hidden.
                App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors = Convert.ToInt32(injectorTrimCountNumericUpDown.Value);
                ThreePartWriteCallback(230, 153, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors));
                SetInjectorTrimUI(Convert.ToInt32(App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimInj1CountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Stored doubled: a trim of 100 becomes 200, and 127.5 becomes 255, the largest
                // value that fits the byte. Codes 145 through 152 belong to injectors 1 through 8
                // in order, matching resetAllTrimCountsButton_Tapped.
                App.SharedConnectedDevice.SetupTableData.INJ1TrimValue = Convert.ToInt32(injectorTrimInj1CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 145, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ1TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimInj2CountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Same doubling as injector 1, sent under code 146.
                App.SharedConnectedDevice.SetupTableData.INJ2TrimValue = Convert.ToInt32(injectorTrimInj2CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 146, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ2TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimInj3CountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Same doubling, sent under code 147.
                App.SharedConnectedDevice.SetupTableData.INJ3TrimValue = Convert.ToInt32(injectorTrimInj3CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 147, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ3TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimInj4CountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Same doubling, sent under code 148.
                App.SharedConnectedDevice.SetupTableData.INJ4TrimValue = Convert.ToInt32(injectorTrimInj4CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 148, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ4TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimInj5CountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Same doubling, sent under code 149.
                App.SharedConnectedDevice.SetupTableData.INJ5TrimValue = Convert.ToInt32(injectorTrimInj5CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 149, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ5TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimInj6CountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Same doubling, sent under code 150.
                App.SharedConnectedDevice.SetupTableData.INJ6TrimValue = Convert.ToInt32(injectorTrimInj6CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 150, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ6TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimInj7CountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Same doubling, sent under code 151.
                App.SharedConnectedDevice.SetupTableData.INJ7TrimValue = Convert.ToInt32(injectorTrimInj7CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 151, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ7TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void injectorTrimInj8CountNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;

                // Same doubling, sent under code 152, the last injector code used by the reset as
                // well.
                App.SharedConnectedDevice.SetupTableData.INJ8TrimValue = Convert.ToInt32(injectorTrimInj8CountNumericUpDown.Value * 2);
                ThreePartWriteCallback(230, 152, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.INJ8TrimValue));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void fuelOffsetNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;
                if (loadCompleted == false) return;

                // Stored in tenths like maximum fueling: 2.5 becomes 25. A negative offset, or one
                // above 25.5, cannot be converted to a byte and is only logged.
                App.SharedConnectedDevice.SetupTableData.FuelOffset = Convert.ToInt32(fuelOffsetNumericUpDown.Value * 10);
                ThreePartWriteCallback(230, 123, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.FuelOffset));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void fuelRatioNumericUpDown_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted == false) return;
                if (loadCompleted == false) return;

                // Sent unscaled under code 3, rounded to the nearest integer. Values outside 0 to
                // 255 cannot be converted to a byte.
                App.SharedConnectedDevice.SetupTableData.InjectorRatio = Convert.ToInt32(fuelRatioNumericUpDown.Value);
                ThreePartWriteCallback(230, 3, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.InjectorRatio));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
