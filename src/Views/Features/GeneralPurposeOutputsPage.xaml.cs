/*
 * Builds a settings page for general-purpose outputs from the shared connected device's limit
 * table and setup table, using a view model that controls column widths. The constructor stores
 * two write callbacks and binds the view model, then queues buildPage on the main thread. Whenever
 * a size is allocated, UpdateLayout switches column widths between landscape and portrait. While
 * the page is visible, a "ReloadPage" message rebuilds it. Each section of buildPage hides a
 * control when its min and max limits are both 255, and disables it when they are equal.
 * Exceptions are reported to App Center Crashes rather than rethrown.
 */
using MyApp.Models;
using MyApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MyApp.Helpers;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Features
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralPurposeOutputsPage : ContentPage
    {

        /// <summary>
        /// Backing list for the settings picker; buildPage clears it and refills it with the same
        /// thirteen entries on every build.
        /// </summary>
        private List<PickerControlItem> tmpOutputSettingTypesList = new List<PickerControlItem>();

        /// <summary>
        /// Backing list for the output picker; buildPage replaces it with filtered copies, so the
        /// picker's ItemsSource ends up as the last list assigned.
        /// </summary>
        private List<PickerControlItem> tmpGPOutputTypesList = new List<PickerControlItem>();

        /// <summary>
        /// Last size seen by OnSizeAllocated, so UpdateLayout runs only when the size actually
        /// changes.
        /// </summary>
        double width = 0;
        double height = 0;

        /// <summary>
        /// Cleared when a reload is requested and set to true only after buildPage finishes without
        /// throwing.
        /// </summary>
        bool loadCompleted = false;
        bool blockChanging = false;

        /// <summary>
        /// Actions supplied by the caller; flashWrite_Tapped invokes FlashWriteCallback.
        /// </summary>
        Action FlashWriteCallback = null;
        Action<byte, byte, byte> ThreePartWriteCallback = null;


        /// <summary>
        /// The view model must be a BaseViewModel, because UpdateLayout casts BindingContext to
        /// that type.
        /// </summary>
        public GeneralPurposeOutputsPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;

                // Copies the page size as it is at construction; UpdateLayout below uses it until
                // OnSizeAllocated records a real size.
                width = this.Width;
                height = this.Height;

                // BindingContext must be set before UpdateLayout, which reads the view model from
                // it.
                BindingContext = vm;

                UpdateLayout();

                // Queued rather than called directly, so the page is built after the constructor
                // returns and on the UI thread.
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
                // Subscribing here and unsubscribing in OnDisappearing means reload messages
                // rebuild the page only while it is on screen.
                MessagingCenter.Subscribe<object, object>(this, "ReloadPage", (sender, args) =>
                {
                    loadCompleted = false;
                    // The rebuild is sent to the main thread because the message may be sent from
                    // another thread and buildPage changes controls.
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
                // Layout may be allocated many times with the same size; this check skips
                // redundant view model updates.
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

        void UpdateLayout()
        {
            try
            {
                BaseViewModel vm = (BaseViewModel)this.BindingContext;
                // Wider than tall is treated as landscape and gets wider columns; a square size,
                // or an unset one, gets the portrait values.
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
                // Clearing first keeps a rebuild from appending a second copy of each entry.
                tmpGPOutputTypesList.Clear();
                tmpOutputSettingTypesList.Clear();

                // Both limits equal to 255 hides the output picker, and the output list stays
                // empty.
                if (App.SharedConnectedDevice.LimitTableData.NumberOfGPOutputsAvailableMin == 255 && App.SharedConnectedDevice.LimitTableData.NumberOfGPOutputsAvailableMax == 255)
                {            
                    outputSelectedComboBox.IsVisible = false;
                }
                else
                {
                    tmpGPOutputTypesList.Add(new PickerControlItem(1, "Output 1"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(2, "Output 2"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(3, "Output 3"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(4, "Output 4"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(5, "Output 5"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(6, "Output 6"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(7, "Output 7"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(8, "Output 8"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(9, "Output 9"));
                    tmpGPOutputTypesList.Add(new PickerControlItem(10, "Output 10"));

                    // The foreach walks the list it started with; each Where/ToList builds a new
                    // list and assigns it to the field, so the enumeration is never modified.
                    // Example: min 2 and max 4 leaves Outputs 2, 3 and 4.
                    foreach (var item in tmpGPOutputTypesList)
                    {
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.NumberOfGPOutputsAvailableMin || item.ID > App.SharedConnectedDevice.LimitTableData.NumberOfGPOutputsAvailableMax)
                        {
                            tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    // A pin index of 0 removes that output. Continuing the example, GP3.PinIndex
                    // == 0 leaves Outputs 2 and 4.
                    if (App.SharedConnectedDevice.SetupTableData.GP1.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 1).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP2.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 2).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP3.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 3).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP4.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 4).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP5.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 5).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP6.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 6).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP7.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 7).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP8.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 8).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP9.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 9).ToList();
                    }

                    if (App.SharedConnectedDevice.SetupTableData.GP10.PinIndex == 0)
                    {
                        tmpGPOutputTypesList = tmpGPOutputTypesList.Where(t => t.ID != 10).ToList();
                    }

                    outputSelectedComboBox.ItemsSource = tmpGPOutputTypesList;
                    outputSelectedComboBox.ItemDisplayBinding = new Binding("Description");
                    // Binds SelectedItem to an "ID" property on the inherited binding context, the
                    // view model.
                    outputSelectedComboBox.SetBinding(Picker.SelectedItemProperty, "ID");
                    // Selects the first remaining output, such as Output 2 in the example above;
                    // if every output was filtered out, this is null.
                    outputSelectedComboBox.SelectedItem = tmpGPOutputTypesList.FirstOrDefault();

                    // With equal limits there is only one choice, so the picker is shown but
                    // locked.
                    if (App.SharedConnectedDevice.LimitTableData.NumberOfGPOutputsAvailableMin == App.SharedConnectedDevice.LimitTableData.NumberOfGPOutputsAvailableMax)
                    {
                        outputSelectedComboBox.IsEnabled = false;
                    }
                }

                // Item IDs 0 to 12 are the values the settings picker offers; changing an ID
                // changes what a selected item refers to.
                tmpOutputSettingTypesList.Add(new PickerControlItem(0, "Not Used"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(1, "RPM"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(2, "Vacuum"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(3, "TPS"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(4, "Water Temperature"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(5, "Air Temperature"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(6, "POT Value"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(7, "Battery Voltage"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(8, "Altitude"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(9, "Fuel Pressure"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(10, "Lambda"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(11, "Timing"));
                tmpOutputSettingTypesList.Add(new PickerControlItem(12, "Injector"));

                outputSelectedSettingsComboBox.ItemsSource = tmpOutputSettingTypesList;
                outputSelectedSettingsComboBox.ItemDisplayBinding = new Binding("Description");
                outputSelectedSettingsComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                // Runs after the settings picker has its items and binding, so a selection can
                // match an item in tmpOutputSettingTypesList.
                SetSelectedGPType();

                if (App.SharedConnectedDevice.LimitTableData.VTechTPSMin == 255 && App.SharedConnectedDevice.LimitTableData.VTechTPSMax == 255)
                {
                    vTecTPSNumericUpDown.IsVisible = false;
                }
                else
                {
                    // The stored 0–255 value is divided by 2.55, so 255 maps to 100. For example,
                    // 128 / 2.55 = 50.2, which Convert.ToInt32 rounds to 50.
                    vTecTPSNumericUpDown.Value = Convert.ToInt32(App.SharedConnectedDevice.SetupTableData.VTechTPS / 2.55);
                    if (App.SharedConnectedDevice.LimitTableData.VTechTPSMin == App.SharedConnectedDevice.LimitTableData.VTechTPSMax)
                    {
                        // Equal limits lock the control at the loaded value, and its Minimum and
                        // Maximum are left unchanged.
                        vTecTPSNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        // The limits use the same 2.55 scaling as the value. For example, a raw
                        // max of 204 becomes 80.
                        vTecTPSNumericUpDown.Minimum = Math.Round(App.SharedConnectedDevice.LimitTableData.VTechTPSMin / 2.55);
                        vTecTPSNumericUpDown.Maximum = Math.Round(App.SharedConnectedDevice.LimitTableData.VTechTPSMax / 2.55);
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMin == 255 && App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMax == 255)
                {
                    auxiliaryPulsesNumericUpDown.IsVisible = false;
                }
                else
                {
                    // Unlike the TPS control, pulses per RPM are shown and bounded with raw
                    // values, without scaling.
                    auxiliaryPulsesNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM;
                    if (App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMin == App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMax)
                    {
                        auxiliaryPulsesNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        auxiliaryPulsesNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMin;
                        auxiliaryPulsesNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMax;
                    }
                }

                // A pin index of 0 means there is no RPM output pin, so the driver label is hidden
                // instead of being filled in by DeviceHelper.
                if (App.SharedConnectedDevice.SetupTableData.RPMOutputPinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.RPMOutputPinIndex, rpmDriverOutputValueLabel);
                }
                else
                {
                    rpmDriverOutputValueLabel.IsVisible = false;
                }

                // Same hide/lock/bound pattern as above, using raw values, for the first auxiliary
                // value.
                if (App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMin == 255 && App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMax == 255)
                {
                    auxiliary1NumericUpDown.IsVisible = false;
                }
                else
                {
                    auxiliary1NumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AuxiliaryOne;
                    if (App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMin == App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMax)
                    {
                        auxiliary1NumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        auxiliary1NumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMin;
                        auxiliary1NumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMax;
                    }
                }

                // The same pattern for the second auxiliary value, with its own limit pair.
                if (App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMin == 255 && App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMax == 255)
                {
                    auxiliary2NumericUpDown.IsVisible = false;
                }
                else
                {
                    auxiliary2NumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo;
                    if (App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMin == App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMax)
                    {
                        auxiliary2NumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        auxiliary2NumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMin;
                        auxiliary2NumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMax;
                    }
                }

                // Reached only if every step above succeeded; an exception leaves this false and
                // the page partly built.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Tap handler that runs the flash-write action given to the constructor. A null callback
        /// would throw here, and nothing in this handler catches it.
        /// </summary>
        void flashWrite_Tapped(System.Object sender, System.EventArgs e)
        {
            FlashWriteCallback();
        }
    }
}
