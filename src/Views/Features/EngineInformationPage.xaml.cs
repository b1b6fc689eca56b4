/*
 * Shows the connected device's engine setup on a Xamarin.Forms page and sends each edit back
 * through caller-supplied write callbacks. buildPage fills the pickers, checkbox, numeric control
 * and text boxes from App.SharedConnectedDevice.SetupTableData, shaped by the limits in
 * LimitTableData. A setting whose min and max are both 255 is hidden, options outside min..max are
 * dropped, and a setting whose min equals max is disabled. Change handlers update SetupTableData
 * and call ThreePartWriteCallback, but only after loadCompleted is set, so filling the controls
 * sends nothing. While the page is shown, a "ReloadPage" message rebuilds it, and the page size
 * picks the view model's column widths.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using MyApp.Models;
using MyApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineInformationPage : ContentPage
    {
        /// <summary>
        /// Last size seen by OnSizeAllocated, kept so layout only changes when the size really
        /// changes.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// Gates every change handler: false while buildPage fills controls, so the selection and
        /// value events it raises write nothing back. It only becomes true when buildPage reaches
        /// its end without throwing.
        /// </summary>
        bool loadCompleted = false;

        /// <summary>
        /// Lets the dual-map handler skip its confirmation dialog for the one selection change it
        /// makes itself when the user cancels.
        /// </summary>
        bool handleSelection = true;
        Action FlashWriteCallback;
        Action<byte, byte, byte> ThreePartWriteCallback;
        /// <summary>
        /// The two write actions come from the caller and are invoked here without null checks, so
        /// the caller must supply both.
        /// </summary>
        public EngineInformationPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                // Before the first layout, Width and Height are usually the same unset value, so
                // width > height is false and UpdateLayout picks the narrow column settings.
                width = Width;
                height = Height;
                BindingContext = vm;
                UpdateLayout();

                // Queued rather than called directly, so buildPage runs on the UI thread after the
                // constructor has returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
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
                // Subscribed here and removed in OnDisappearing, so a reload request only rebuilds
                // the page while it is on screen.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared before the rebuild is queued, so the control changes buildPage makes
                    // do not reach the handlers and get written back.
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // OnSizeAllocated can fire many times with the same size; comparing first keeps
                // UpdateLayout from resetting the view model each time. For example, rotating from
                // 400x800 to 800x400 switches to the 200/100 landscape widths.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Sets the view model's column widths and value alignment from the stored size: wider than
        /// tall gives 200/100 with "Start", anything else (including a square or unset size) gives
        /// 115/50 with "Center".
        /// </summary>
        void UpdateLayout()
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Every section follows one pattern: min and max both 255 hide the control; otherwise the
        /// control shows the current setup value, restricted to the limit range, and is disabled
        /// when min equals max. Each picker falls back to its first allowed option when the stored
        /// value is not allowed.
        /// </summary>
        public void buildPage()
        {
            try
            {
                // Reset first so that a checkbox hidden by the limit check below is left unchecked
                // rather than keeping an earlier state.
                twoStrikeEngineCheckbox.IsChecked = false;
                if (App.SharedConnectedDevice.LimitTableData.EngineTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.EngineTypeMax == 255)
                {
                    engineTypeComboBox.IsVisible = false;
                }
                else
                {
                    var engineTypes = new List<PickerControlItem>
                    {
                        new PickerControlItem(0, "Piston Engine"),
                        new PickerControlItem(1, "Rotory Engine")
                    };

                    foreach (var item in engineTypes)
                    {
                        // Reassigning engineTypes inside the loop is allowed because foreach keeps
                        // enumerating the original list; each pass builds a new filtered copy.
                        // With EngineTypeMin 1 and EngineTypeMax 1, only ID 1 remains and the
                        // picker is disabled below.
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.EngineTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.EngineTypeMax)
                        {
                            engineTypes = (from t in engineTypes
                                           where t.ID != item.ID
                                           select t).ToList();
                        }
                    }

                    engineTypeComboBox.ItemsSource = engineTypes;
                    engineTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    engineTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    // Setting SelectedItem raises the picker's change event, but loadCompleted is
                    // still false, so nothing is written.
                    PickerControlItem selectedItem = (from i in engineTypes where i.ID == App.SharedConnectedDevice.SetupTableData.EngineType select i).FirstOrDefault();
                    if (selectedItem != null)
                    {
                        engineTypeComboBox.SelectedItem = selectedItem;
                    }
                    else
                    {
                        // If filtering removed every option, FirstOrDefault gives null and the
                        // picker is left with no selection.
                        engineTypeComboBox.SelectedItem = engineTypes.FirstOrDefault();
                    }

                    if (App.SharedConnectedDevice.LimitTableData.EngineTypeMin == App.SharedConnectedDevice.LimitTableData.EngineTypeMax)
                    {
                        engineTypeComboBox.IsEnabled = false;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.CylindersTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.CylindersTypeMax == 255)
                {
                    cylindersTypeComboBox.IsVisible = false;
                }
                else
                {
                    cylindersTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    cylindersTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    // The option list depends on the stored engine type: 0 gives cylinder counts,
                    // any other value gives rotor counts. Both lists are filtered by the same
                    // CylindersTypeMin and CylindersTypeMax limits.
                    if (App.SharedConnectedDevice.SetupTableData.EngineType == 0)
                    {
                        // Not every number in range appears: 7, 9 and 11 are absent. With limits
                        // 1..12 nine options remain, and a stored value of 7 matches none, so the
                        // first option is selected.
                        var cylinderTypes = new List<PickerControlItem>
                        {
                            new PickerControlItem(1, "1 Cylinder"),
                            new PickerControlItem(2, "2 Cylinders"),
                            new PickerControlItem(3, "3 Cylinders"),
                            new PickerControlItem(4, "4 Cylinders"),
                            new PickerControlItem(5, "5 Cylinders"),
                            new PickerControlItem(6, "6 Cylinders"),
                            new PickerControlItem(8, "8 Cylinders"),
                            new PickerControlItem(10, "10 Cylinders"),
                            new PickerControlItem(12, "12 Cylinders")
                        };

                        foreach (var item in cylinderTypes)
                        {
                            if (item.ID < App.SharedConnectedDevice.LimitTableData.CylindersTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.CylindersTypeMax)
                            {
                                cylinderTypes = (from t in cylinderTypes
                                                 where t.ID != item.ID
                                                 select t).ToList();
                            }
                        }

                        cylindersTypeComboBox.ItemsSource = cylinderTypes;
                        // A null result (stored count not among the allowed options) falls through
                        // to the first option.
                        PickerControlItem selectedItem = (from i in cylinderTypes where i.ID == App.SharedConnectedDevice.SetupTableData.CylindersType select i).FirstOrDefault();

                        if (selectedItem != null)
                        {
                            cylindersTypeComboBox.SelectedItem = selectedItem;
                        }
                        else
                        {
                            cylindersTypeComboBox.SelectedItem = cylinderTypes.FirstOrDefault();
                        }
                    }
                    else
                    {
                        var rotoryTypes = new List<PickerControlItem>
                        {
                            new PickerControlItem(1, "1 Rotor"),
                            new PickerControlItem(2, "2 Rotor"),
                            new PickerControlItem(3, "3 Rotor"),
                            new PickerControlItem(4, "4 Rotor"),
                            new PickerControlItem(5, "5 Rotor"),
                            new PickerControlItem(6, "6 Rotor"),
                            new PickerControlItem(7, "7 Rotor"),
                            new PickerControlItem(8, "8 Rotor"),
                            new PickerControlItem(9, "9 Rotor"),
                            new PickerControlItem(10, "10 Rotor"),
                            new PickerControlItem(11, "11 Rotor"),
                            new PickerControlItem(12, "12 Rotor"),
                        };

                        foreach (var item in rotoryTypes)
                        {
                            if (item.ID < App.SharedConnectedDevice.LimitTableData.CylindersTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.CylindersTypeMax)
                            {
                                rotoryTypes = (from t in rotoryTypes
                                               where t.ID != item.ID
                                               select t).ToList();
                            }
                        }

                        cylindersTypeComboBox.ItemsSource = rotoryTypes;
                        PickerControlItem selectedItem = (from i in rotoryTypes where i.ID == App.SharedConnectedDevice.SetupTableData.CylindersType select i).FirstOrDefault();

                        if (selectedItem != null)
                        {
                            cylindersTypeComboBox.SelectedItem = selectedItem;
                        }
                        else
                        {
                            cylindersTypeComboBox.SelectedItem = rotoryTypes.FirstOrDefault();
                        }
                    }

                    if (App.SharedConnectedDevice.LimitTableData.CylindersTypeMin == App.SharedConnectedDevice.LimitTableData.CylindersTypeMax)
                    {
                        cylindersTypeComboBox.IsEnabled = false;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.RPMRangeMin == 255 && App.SharedConnectedDevice.LimitTableData.RPMRangeMax == 255)
                {
                    engineConfigurationRPMRangeNumericUpDown.IsVisible = false;
                }
                else
                {
                    // The device stores the range in hundreds; a stored value of 80 is shown as
                    // 8000.
                    engineConfigurationRPMRangeNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.RPMRange * 100;

                    if (App.SharedConnectedDevice.LimitTableData.RPMRangeMin == App.SharedConnectedDevice.LimitTableData.RPMRangeMax)
                    {
                        engineConfigurationRPMRangeNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        // Minimum and Maximum are only set when the range can change; a
                        // single-value range just disables the control with the scaled value
                        // shown.
                        engineConfigurationRPMRangeNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.RPMRangeMin;
                        engineConfigurationRPMRangeNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.RPMRangeMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMin == 255 && App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMax == 255)
                {
                    twoStrikeEngineCheckbox.IsVisible = false;
                }
                else
                {
                    // Set while loadCompleted is false, so the CheckedChanged event this may raise
                    // writes nothing.
                    twoStrikeEngineCheckbox.IsChecked = App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine;

                    if (App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMin == App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMax)
                    {
                        twoStrikeEngineCheckbox.IsEnabled = false;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMax == 255)
                {
                    engineShutdownTypeComboBox.IsVisible = false;
                }
                else
                {
                    var engineShutdownTypes = new List<PickerControlItem>
                    {
                        new PickerControlItem(0, "Fuel First"),
                        new PickerControlItem(1, "Fuel & Spark"),
                    };

                    foreach (var item in engineShutdownTypes)
                    {
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMax)
                        {
                            engineShutdownTypes = (from t in engineShutdownTypes
                                                   where t.ID != item.ID
                                                   select t).ToList();
                        }
                    }

                    engineShutdownTypeComboBox.ItemsSource = engineShutdownTypes;
                    engineShutdownTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    engineShutdownTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    PickerControlItem selectedItem = (from i in engineShutdownTypes where i.ID == App.SharedConnectedDevice.SetupTableData.EngineShutdownType select i).FirstOrDefault();
                    if (selectedItem != null)
                    {
                        engineShutdownTypeComboBox.SelectedItem = selectedItem;
                    }
                    else
                    {
                        engineShutdownTypeComboBox.SelectedItem = engineShutdownTypes.FirstOrDefault();
                    }

                    if (App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMin == App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMax)
                    {
                        engineShutdownTypeComboBox.IsEnabled = false;
                    }
                }

                // Also hidden when min and max are both 0, where only "Off" (ID 0) would be left
                // to choose.
                if (App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMax == 255 ||
                    App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin == 0 && App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMax == 0)
                {
                    dualMapSelectionComboBox.IsVisible = false;
                }
                else
                {
                    // IDs 0 and 5 share the label "Off", so two options can look identical in the
                    // picker while storing different values.
                    var dualMapSelectionTypes = new List<PickerControlItem>
                    {
                        new PickerControlItem(0, "Off"),
                        new PickerControlItem(1, "Cam 2"),
                        new PickerControlItem(2, "Fuel Pressure"),
                        new PickerControlItem(3, "Altitude"),
                        new PickerControlItem(4, "Software"),
                        new PickerControlItem(5, "Off"),
                        new PickerControlItem(6, "Dual Map"),
                    };

                    foreach (var item in dualMapSelectionTypes)
                    {
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMax)
                        {
                            dualMapSelectionTypes = (from t in dualMapSelectionTypes
                                                     where t.ID != item.ID
                                                     select t).ToList();
                        }
                    }

                    dualMapSelectionComboBox.ItemsSource = dualMapSelectionTypes;
                    dualMapSelectionComboBox.ItemDisplayBinding = new Binding("Description");
                    dualMapSelectionComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    PickerControlItem selectedItem = (from i in dualMapSelectionTypes where i.ID == App.SharedConnectedDevice.SetupTableData.DualMapSelectionType select i).FirstOrDefault();
                    if (selectedItem != null)
                    {
                        dualMapSelectionComboBox.SelectedItem = selectedItem;
                    }
                    else
                    {
                        dualMapSelectionComboBox.SelectedItem = dualMapSelectionTypes.FirstOrDefault();
                    }

                    if (App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMax)
                    {
                        dualMapSelectionComboBox.IsEnabled = false;
                    }
                }

                nameTextbox.Text = App.SharedConnectedDevice.SetupTableData.VehicleName;
                modelTextbox.Text = App.SharedConnectedDevice.SetupTableData.VehicleModel;
                // Runs after every picker section, so an exception in any of them skips these text
                // boxes and leaves loadCompleted false, so no edits are written back.
                engineTextbox.Text = App.SharedConnectedDevice.SetupTableData.EngineTypeDescription.ToString();

                // Set last, so only user changes from this point on are written to the device.
                loadCompleted = true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            // Hands the tap straight to the caller's action.
            FlashWriteCallback();
        }

        /// <summary>
        /// Copies the chosen option's ID into the setup data, then sends it as the third byte of
        /// the write; the first two bytes are fixed for this setting.
        /// </summary>
        private void cylindersTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // If the list had no options, SelectedItem is null and reading ID throws; the
                    // catch tracks it and no write is sent.
                    PickerControlItem selectedItem = ((PickerControlItem)cylindersTypeComboBox.SelectedItem);
                    App.SharedConnectedDevice.SetupTableData.CylindersType = selectedItem.ID;
                    ThreePartWriteCallback(0xE6, 0x50, (byte)App.SharedConnectedDevice.SetupTableData.CylindersType);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void engineShutdownTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Same pattern as the cylinder handler, with its own second byte for this
                    // setting.
                    PickerControlItem selectedItem = ((PickerControlItem)engineShutdownTypeComboBox.SelectedItem);
                    App.SharedConnectedDevice.SetupTableData.EngineShutdownType = selectedItem.ID;
                    ThreePartWriteCallback(0xE6, 0x55, (byte)App.SharedConnectedDevice.SetupTableData.EngineShutdownType);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void twoStrikeEngineCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Convert.ToByte(bool) gives 1 when checked and 0 when not. Here the write is
                    // sent before the setup data is updated, the reverse of the other handlers.
                    ThreePartWriteCallback(0xE6, 0x31, Convert.ToByte(twoStrikeEngineCheckbox.IsChecked));
                    App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine = twoStrikeEngineCheckbox.IsChecked;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void engineConfigurationRPMRangeNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Reverses the scaling in buildPage: a shown value of 8000 stores 80. RPMRange
                    // is assigned before the byte conversion, so a result above 255 makes
                    // Convert.ToByte throw into the catch after the setup data has changed but
                    // with no write sent.
                    App.SharedConnectedDevice.SetupTableData.RPMRange = Convert.ToInt32(engineConfigurationRPMRangeNumericUpDown.Value / 100);
                    ThreePartWriteCallback(0xE6, 0x51, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.RPMRange));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void dualMapSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    if (handleSelection)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel"))
                            {
                                // Read when OK is pressed, so it is whatever the picker holds at
                                // that moment.
                                PickerControlItem selectedItem = ((PickerControlItem)dualMapSelectionComboBox.SelectedItem);
                                App.SharedConnectedDevice.SetupTableData.DualMapSelectionType = selectedItem.ID;
                                ThreePartWriteCallback(0xE6, 0x0D, (byte)App.SharedConnectedDevice.SetupTableData.DualMapSelectionType);
                            }
                            else
                            {
                                handleSelection = false;

                                // The cast relies on buildPage having set ItemsSource to a
                                // List<PickerControlItem>.
                                var dualMapSelectionTypes = (List<PickerControlItem>)dualMapSelectionComboBox.ItemsSource;
                                dualMapSelectionComboBox.SelectedItem = (from i in dualMapSelectionTypes where i.ID == App.SharedConnectedDevice.SetupTableData.DualMapSelectionType select i).FirstOrDefault();
                            }
                        });
                    }

                    // Reached on every handled change, including right after a dialog is only
                    // queued, so the next user selection shows the dialog again.
                    handleSelection = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
