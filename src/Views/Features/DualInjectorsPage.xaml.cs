/*
 * Builds a settings page for a connected device's micro-fueling options. It fills numeric controls
 * and a type picker from the shared device's setup table, then hides, disables or bounds each
 * control according to its min/max pair in the limit table. buildPage runs on the main thread
 * after construction, and again whenever a "ReloadPage" message arrives while the page is shown.
 * It sets loadCompleted only at its end, so the change handlers ignore the values it assigns.
 * After loading, each user edit updates the setup table and is sent through the three-byte write
 * callback supplied by the caller. Most methods report exceptions to App Center Crashes instead of
 * letting them propagate.
 */
namespace MyApp.Views.Features
{
    using Microsoft.AppCenter.Crashes;
    using MyApp.Helpers;
    using MyApp.Models;
    using MyApp.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DualInjectorsPage : ContentPage
    {
        /// <summary>
        /// Last page size seen, kept so that OnSizeAllocated recalculates the column layout only
        /// when the size actually changes.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Gate for the change handlers. While false, control values are being filled from the
        /// device tables and must not be written back.
        /// </summary>
        private bool loadCompleted = false;
        /// <summary>
        /// Supplied by the caller and invoked when the flash-write element is tapped; this page
        /// passes no arguments to it.
        /// </summary>
        Action FlashWriteCallback;
        /// <summary>
        /// Set to false just before code reverts a cancelled picker choice. The selection event
        /// that follows is then skipped once and sets this back to true.
        /// </summary>
        private bool handleSelection = true;
        /// <summary>
        /// Supplied by the caller; every edit on this page passes 0xE6, a per-setting byte, and the
        /// new value narrowed to a byte.
        /// </summary>
        Action<byte, byte, byte> ThreePartWriteCallback;
        /// <summary>
        /// Stores the callbacks and view model, applies the column layout, and defers building the
        /// controls to the main thread.
        /// </summary>
        public DualInjectorsPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                width = Width;
                height = Height;
                // Must precede UpdateLayout, which casts BindingContext to BaseViewModel. A null
                // context there would throw inside UpdateLayout's own catch.
                BindingContext = vm;
                UpdateLayout();
                // Queued rather than called directly, so the controls are filled after
                // construction returns. loadCompleted is still false, so the assignments trigger
                // no writes.
                Device.BeginInvokeOnMainThread(() => buildPage());
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Each reload message clears loadCompleted before rebuilding, so the values
                // buildPage assigns do not write back to the device. The matching unsubscribe in
                // OnDisappearing keeps a later OnAppearing from adding a second handler.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    loadCompleted = false;
                    Device.BeginInvokeOnMainThread(() => buildPage());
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
                // Size allocation can repeat with unchanged values; this check skips pointless
                // view-model updates.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                var vm = (BaseViewModel)BindingContext;
                // Wider than tall is treated as landscape. For example, 800 by 400 gives columns
                // of 200 and 100 with start alignment, while 400 by 800 gives 115 and 50 centred.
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public void buildPage()
        {
            try
            {
                // A positive pin index has the helper fill the driver-output label; otherwise the
                // label is hidden. Its visibility later feeds the group-box decision in
                // setMicroFuellingType.
                if (App.SharedConnectedDevice.SetupTableData.MicroFuelPinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.MicroFuelPinIndex, microFuelingDriverOutputValueLabel);
                }
                else
                {
                    microFuelingDriverOutputValueLabel.IsVisible = false;
                }

                // When both bounds are 255, the code treats the setting as absent and hides the
                // control. The same pattern repeats for the next two controls and for the type
                // picker.
                if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin == 255 && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMax == 255)
                {
                    injectorRatioAdjustNumericUpDown.IsVisible = false;
                }
                else
                {
                    // Equal bounds mean a single allowed value, so the control shows the stored
                    // value but is disabled. Otherwise the limit table supplies the range.
                    injectorRatioAdjustNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment;
                    if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMax)
                    {
                        injectorRatioAdjustNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        injectorRatioAdjustNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin;
                        injectorRatioAdjustNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin == 255 && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMax == 255)
                {
                    injectorDutyLimitNumericUpDown.IsVisible = false;
                }
                else
                {
                    injectorDutyLimitNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit;
                    if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMax)
                    {
                        injectorDutyLimitNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        injectorDutyLimitNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin;
                        injectorDutyLimitNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin == 255 && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMax == 255)
                {
                    injectorTimeLimitNumericUpDown.IsVisible = false;
                }
                else
                {
                    // The setup table holds the time limit in tenths. A stored 25 is shown as 2.5,
                    // and the handler below multiplies by 10 when writing back.
                    injectorTimeLimitNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit) / 10;
                    if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMax)
                    {
                        injectorTimeLimitNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        injectorTimeLimitNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin;
                        injectorTimeLimitNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMax == 255)
                {
                    microFuelingTypeComboBox.IsVisible = false;
                    microFuellingInjectorGroupBox.IsVisible = false;
                }
                else
                {
                    // IDs 0 to 2 are the candidate types; only those within the limit table's
                    // range stay in the picker.
                    var microFuellingTypes = new List<PickerControlItem>()
                    {
                        new PickerControlItem(0, "Off"),
                        new PickerControlItem(1, "Ratio  (4 Cr)"),
                        new PickerControlItem(2, "Graph  (4 Cr)")
                    };

                    // remove MicroFuelingTypes that is/are outside of the device's operative range
                    foreach (var item in microFuellingTypes)
                    {
                        // Reassigning microFuellingTypes inside the loop is allowed because
                        // foreach keeps enumerating the original list object. For example, with
                        // min 0 and max 1, item 2 is filtered out and the picker offers only IDs 0
                        // and 1.
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMax)
                        {
                            microFuellingTypes = microFuellingTypes.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    microFuelingTypeComboBox.ItemsSource = microFuellingTypes;
                    microFuelingTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    microFuelingTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");
                    // If the stored type was filtered out or is unknown, the first remaining item
                    // is selected instead. The resulting selection event is ignored because
                    // loadCompleted is still false.
                    var selection = microFuellingTypes.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.MicroFuelingType).FirstOrDefault();
                    if (selection != null)
                    {
                        microFuelingTypeComboBox.SelectedItem = selection;
                    }
                    else
                    {
                        microFuelingTypeComboBox.SelectedItem = microFuellingTypes.FirstOrDefault();
                    }

                    // With a single permitted type the picker only displays it and cannot be
                    // changed.
                    if (App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMax)
                    {
                        microFuelingTypeComboBox.IsEnabled = false;
                    }
                }
                // Runs even when the picker is hidden, so control and group visibility always
                // follow the stored type.
                setMicroFuellingType();

                // Only from here on do user edits reach the setup table and the write callback.
                loadCompleted = true;
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void flashWrite_Tapped(object sender, System.EventArgs e)
        {
            FlashWriteCallback();
        }

      

        public void setMicroFuellingType()
        {
            try
            {
                // Type 0 and type 2 hide all three numeric controls; type 1 shows each unless both
                // its bounds are 255. Any other value leaves visibility as buildPage set it.
                switch (App.SharedConnectedDevice.SetupTableData.MicroFuelingType)
                {
                    case 0:
                        injectorRatioAdjustNumericUpDown.IsVisible = false;
                        injectorDutyLimitNumericUpDown.IsVisible = false;
                        injectorTimeLimitNumericUpDown.IsVisible = false;
                        break;
                    case 1:
                        injectorRatioAdjustNumericUpDown.IsVisible = !(App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin == 255 && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMax == 255);
                        injectorDutyLimitNumericUpDown.IsVisible = !(App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin == 255 && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMax == 255);
                        injectorTimeLimitNumericUpDown.IsVisible = !(App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin == 255 && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMax == 255);
                        break;
                    case 2:
                        injectorRatioAdjustNumericUpDown.IsVisible = false;
                        injectorDutyLimitNumericUpDown.IsVisible = false;
                        injectorTimeLimitNumericUpDown.IsVisible = false;
                        break;
                }

                // The group box stays visible while any numeric control or the driver-output label
                // is visible, and hides once all of them are hidden.
                if (injectorRatioAdjustNumericUpDown.IsVisible == true || injectorDutyLimitNumericUpDown.IsVisible == true || injectorTimeLimitNumericUpDown.IsVisible == true || microFuelingDriverOutputValueLabel.IsVisible == true)
                {
                    microFuellingInjectorGroupBox.IsVisible = true;
                }
                else
                {
                    microFuellingInjectorGroupBox.IsVisible = false;
                }
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void injectorRatioAdjustNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {

                if (loadCompleted)
                {
                    // The setup table is updated before the byte conversion. A value outside 0 to
                    // 255 therefore changes the stored value, then throws OverflowException here
                    // and skips the write.
                    App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment = Convert.ToInt32(injectorRatioAdjustNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, 0x42, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void injectorDutyLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit = Convert.ToInt32(injectorDutyLimitNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, 0x41, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void injectorTimeLimitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Converts the displayed value back to tenths, for example 2.5 becomes 25.
                    // Convert.ToInt32 rounds rather than truncates, and results above 255 fail in
                    // Convert.ToByte after the table is updated.
                    App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit = Convert.ToInt32(injectorTimeLimitNumericUpDown.Value * 10);
                    ThreePartWriteCallback(0xE6, 0x43, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void microFuelingTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // ensure that the fields are set up as they must have changed
                if (loadCompleted)
                {
                    if (handleSelection)
                    {
                        // The picker already shows the new item while the warning is displayed.
                        // The async alert runs on the main thread, and the stored type changes
                        // only if the user confirms.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var answer = await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel");
                            if (answer)
                            {
                                // Only on OK is the setup table changed and the new type ID sent
                                // to the device.
                                var thisItem = (PickerControlItem)microFuelingTypeComboBox.SelectedItem;
                                App.SharedConnectedDevice.SetupTableData.MicroFuelingType = thisItem.ID;
                                ThreePartWriteCallback(0xE6, 0x66, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingType);
                            }
                            //Cancel
                            else
                            {
                                // Restoring the stored type raises this event again. The flag
                                // makes that second call skip the warning and reset
                                // handleSelection to true.
                                handleSelection = false;
                                List<PickerControlItem> microFuellingTypes = (List<PickerControlItem>)microFuelingTypeComboBox.ItemsSource;
                                microFuelingTypeComboBox.SelectedItem = microFuellingTypes.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.MicroFuelingType).FirstOrDefault();
                            }
                            // Reads the stored type, so after a cancel the controls revert to the
                            // unchanged type's visibility; after OK they follow the new type.
                            setMicroFuellingType();
                        });
                    }
                    else
                    {
                        // Reached only for the selection raised by the cancel path; re-enables the
                        // warning for the next user change.
                        handleSelection = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
