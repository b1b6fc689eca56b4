/*
 * Shows and edits the connected device's fuel start and accelerator pump settings. The limit table
 * decides which controls appear, which are locked and what their bounds are, and the setup table
 * supplies the current values. The constructor stores two write callbacks, sets the
 * orientation-based column widths on the view model and queues buildPage on the main thread;
 * buildPage fills every control and only then sets loadCompleted. Change handlers check
 * loadCompleted, copy the new value into the shared setup table and send it through the three-byte
 * write callback, while the flash tap calls the other callback. A "ReloadPage" message clears the
 * flag and rebuilds the page, but only between OnAppearing and OnDisappearing.
 */
using MyApp.ViewModels;
using MyApp.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Features
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelStartAndACCTimingPage : ContentPage
	{
        /// <summary>
        /// Invoked with no arguments each time the flash control is tapped; the page adds no checks
        /// of its own around it.
        /// </summary>
        Action FlashWriteCallback;
        /// <summary>
        /// Receives three bytes per edit: every handler here passes 0xE6 first, a byte fixed per
        /// setting second, and the new stored value third.
        /// </summary>
        Action<Byte, Byte, Byte> ThreePartWriteCallback;

        /// <summary>
        /// Last size used to choose column widths; OnSizeAllocated compares against these so that
        /// UpdateLayout only reruns when the size actually changes.
        /// </summary>
        double width;
        double height;

        //Use this to prevent events firing before the UI can be loaded properly
        bool loadCompleted = false;

        /// <summary>
        /// Any exception during setup, including one from InitializeComponent, is sent to App
        /// Center Crashes and swallowed, so the page can still be created with some controls left
        /// unconfigured.
        /// </summary>
        public FuelStartAndACCTimingPage(Action flashWriteCallback,
                                         Action<Byte, Byte, Byte> threePartWriteCallback,
                                         BaseViewModel vm)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;

                //Set column widths based on orientation
                width = this.Width;
                height = this.Height;
                // The view model must be the binding context before UpdateLayout runs, because
                // UpdateLayout casts BindingContext to BaseViewModel to set the column widths.
                BindingContext = vm;
                // Width and Height are read before the page has been given a size, so this first
                // pass uses whatever values they hold then; OnSizeAllocated redoes the columns
                // once a real size arrives.
                UpdateLayout();

                //Build the page layout
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Queued rather than called directly, so the control setup runs on the main
                    // thread after the constructor has returned.
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Subscribes each time the page appears, and OnDisappearing removes the subscription, so
        /// reload requests are only handled while the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                //Message center subscriptions
                MessagingCenter.Subscribe<System.Object, System.Object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared before the rebuild so that the values buildPage puts into the
                    // controls don't fire change handlers that would write them straight back to
                    // the device; it stays false until buildPage completes.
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
                // The message name and the object/object type arguments must match those used in
                // Subscribe for this call to remove that subscription.
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Called by the layout system whenever the page gets a size; the parameters shadow the
        /// fields, which is why the fields are reached through this.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                // Comparing with the stored size means a repeat allocation of the same size, for
                // example 400x800 twice, doesn't redo the column update.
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

        //Updated the columns per orientation to conserve screen space in profrait
        private void UpdateLayout()
        {
            try
            {
                // If the binding context is null or not a BaseViewModel, the cast or the property
                // assignments throw, the catch only logs the exception and the columns keep their
                // previous settings.
                var vm = (BaseViewModel)BindingContext;
                // Landscape only when strictly wider than tall; a square size such as 600x600
                // takes the narrower portrait columns.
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

        //Buil the page layout using downloaded device data
        public void buildPage()
        {
            // Each setting follows the same rule from the limit table: min and max both 255 hides
            // the control; min equal to max shows the stored value but disables the control and
            // leaves its bounds unset; otherwise the limits become the control's Minimum and
            // Maximum. An exception anywhere stops the remaining setup and leaves loadCompleted
            // false, so the change handlers stay inactive.
            try
            {
                if (App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMax == 255)
                { tuningModeComboBox.IsVisible = false; }
                else
                {
                    // Candidate modes, each identified by the ID the device stores in
                    // AdjustmentType.
                    var items = new List<PickerControlItem>
                    {
                        new PickerControlItem(0, "Single Value"),
                        new PickerControlItem(1, "Temperature Graphs  (1 Cr)")
                    };

                    //Filter out IDs not supported
                    foreach (var item in items)
                    {
                        // foreach evaluates items only once, so reassigning items to a filtered
                        // copy inside the loop doesn't disturb the enumeration of the original
                        // list; with limits of 1 to 1, for example, only ID 1 survives and the
                        // picker is then disabled as read only.
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMin ||
                            item.ID > App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMax)
                        {
                            items = items.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    tuningModeComboBox.ItemsSource = items;
                    tuningModeComboBox.ItemDisplayBinding = new Binding("Description");
                    // Binds the picker's selected item to the path ID on the page's binding
                    // context; the SelectedItem assignment that follows sets the choice shown when
                    // the page is built.
                    tuningModeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");
                    // Picks the item whose ID matches the device's stored mode. If the stored
                    // value isn't in the filtered list, the first allowed item is shown instead,
                    // or nothing when the list is empty.
                    var selectedItem = items.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.AdjustmentType).FirstOrDefault();
                    if (selectedItem != null)
                    {
                        tuningModeComboBox.SelectedItem = selectedItem;
                    }
                    else
                    {
                        tuningModeComboBox.SelectedItem = items.FirstOrDefault();
                    }

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMin == App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMax)
                    { tuningModeComboBox.IsEnabled = false; }
                }

                if (App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMax == 255)
                { fuelPostStartEnrichmentNumericUpDown.IsVisible = false; }
                else
                {
                    // The stored value is in tenths, so 25 from the device shows as 2.5; the
                    // change handler multiplies by 10 when writing back.
                    fuelPostStartEnrichmentNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.PostStartEnrichment) / 10.0f;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMin == App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMax)
                    { fuelPostStartEnrichmentNumericUpDown.IsEnabled = false; }
                    else
                    {
                        // The bounds are applied exactly as read from the limit table, without the
                        // divide by 10 used for the displayed value.
                        fuelPostStartEnrichmentNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMin;
                        fuelPostStartEnrichmentNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMax == 255)
                { fuelStartPrimePulseNumericUpDown.IsVisible = false; }
                else
                {
                    // Shown and written back without scaling.
                    fuelStartPrimePulseNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMin == App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMax)
                    { fuelStartPrimePulseNumericUpDown.IsEnabled = false; }
                    else
                    {
                        fuelStartPrimePulseNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMin;
                        fuelStartPrimePulseNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMin == 255 &&
                   App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMax == 255)
                { acceleratorPumpTypeComboBox.IsVisible = false; }
                else
                {
                    // IDs match the device's AcceleratorPumpType values; the range filter below
                    // works as for the tuning mode list, so limits of 1 to 2 leave only MAP and
                    // TPS.
                    var items = new List<PickerControlItem>
                    {
                        new PickerControlItem(0, "None"),
                        new PickerControlItem(1, "MAP"),
                        new PickerControlItem(2, "TPS"),
                        new PickerControlItem(3, "MAP & TPS")
                    };

                    //Filter out IDs not supported
                    foreach (var item in items)
                    {
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMin ||
                            item.ID > App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMax)
                        {
                            items = items.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    acceleratorPumpTypeComboBox.ItemsSource = items;
                    acceleratorPumpTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    acceleratorPumpTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");
                    // Same selection rule as the tuning mode picker: the stored type if it is
                    // allowed, otherwise the first remaining item.
                    var selectedItem = items.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType).FirstOrDefault();
                    if (selectedItem != null)
                    {
                        acceleratorPumpTypeComboBox.SelectedItem = selectedItem;
                    }
                    else
                    {
                        acceleratorPumpTypeComboBox.SelectedItem = items.FirstOrDefault();
                    }

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMax)
                    { acceleratorPumpTypeComboBox.IsEnabled = false; }
                }

                // Called on every build, after the pump type picker has either been filled and
                // selected or been hidden.
                SetAcceleratorPump();

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMax == 255)
                { acceleratorVacuumPumpEnrichmentNumericUpDown.IsVisible = false; }
                else
                {
                    // Stored in tenths, so 50 shows as 5.0.
                    acceleratorVacuumPumpEnrichmentNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment) / 10.0f;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMax)
                    { acceleratorVacuumPumpEnrichmentNumericUpDown.IsEnabled = false; }
                    else
                    {
                        // Bounds come straight from the limit table, unscaled.
                        acceleratorVacuumPumpEnrichmentNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMin;
                        acceleratorVacuumPumpEnrichmentNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMax == 255)
                { acceleratorPumpVacuumSensitivityNumericUpDown.IsVisible = false; }
                else
                {
                    // Shown without scaling.
                    acceleratorPumpVacuumSensitivityNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMax)
                    { acceleratorPumpVacuumSensitivityNumericUpDown.IsEnabled = false; }
                    else
                    {
                        acceleratorPumpVacuumSensitivityNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMin;
                        acceleratorPumpVacuumSensitivityNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMax == 255)
                { acceleratorPumpVacuumMaxRPMNumericUpDown.IsVisible = false; }
                else
                {
                    // Stored in hundreds of RPM, so 35 shows as 3500.
                    acceleratorPumpVacuumMaxRPMNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM * 100;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMax)
                    { acceleratorPumpVacuumMaxRPMNumericUpDown.IsEnabled = false; }
                    else
                    {
                        // Bounds come straight from the limit table, without the multiply by 100
                        // used for the displayed value.
                        acceleratorPumpVacuumMaxRPMNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMin;
                        acceleratorPumpVacuumMaxRPMNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMax == 255)
                { acceleratorPumpVacuumStrokesNumericUpDown.IsVisible = false; }
                else
                {
                    // Shown without scaling.
                    acceleratorPumpVacuumStrokesNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMax)
                    { acceleratorPumpVacuumStrokesNumericUpDown.IsEnabled = false; }
                    else
                    {
                        acceleratorPumpVacuumStrokesNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMin;
                        acceleratorPumpVacuumStrokesNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMax == 255)
                { acceleratorPumpTPSEnrichmentNumericUpDown.IsVisible = false; }
                else
                {
                    // Stored in tenths; the TPS enrichment handler multiplies by 10 when writing
                    // back.
                    acceleratorPumpTPSEnrichmentNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment) / 10.0f;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMax)
                    { acceleratorPumpTPSEnrichmentNumericUpDown.IsEnabled = false; }
                    else
                    {
                        acceleratorPumpTPSEnrichmentNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMin;
                        acceleratorPumpTPSEnrichmentNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMax == 255)
                { acceleratorPumpTPSSensitivityNumericUpDown.IsVisible = false; }
                else
                {
                    // Shown without scaling; the TPS sensitivity handler writes the stepper value
                    // back unchanged apart from rounding.
                    acceleratorPumpTPSSensitivityNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMax)
                    { acceleratorPumpTPSSensitivityNumericUpDown.IsEnabled = false; }
                    else
                    {
                        acceleratorPumpTPSSensitivityNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMin;
                        acceleratorPumpTPSSensitivityNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMax == 255)
                { acceleratorPumpTPSMaxRPMNumericUpDown.IsVisible = false; }
                else
                {
                    // Stored in hundreds of RPM; the TPS max RPM handler divides by 100 when
                    // writing back.
                    acceleratorPumpTPSMaxRPMNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM * 100;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMax)
                    { acceleratorPumpTPSMaxRPMNumericUpDown.IsEnabled = false; }
                    else
                    {
                        acceleratorPumpTPSMaxRPMNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMin;
                        acceleratorPumpTPSMaxRPMNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMax;
                    }
                }

                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMin == 255 &&
                    App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMax == 255)
                { acceleratorPumpTPSStrokesNumericUpDown.IsVisible = false; }
                else
                {
                    // Shown without scaling.
                    acceleratorPumpTPSStrokesNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes;

                    //Check for read only
                    if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMax)
                    { acceleratorPumpTPSStrokesNumericUpDown.IsEnabled = false; }
                    else
                    {
                        acceleratorPumpTPSStrokesNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMin;
                        acceleratorPumpTPSStrokesNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMax;
                    }
                }

                // Reached only when every control was configured without an exception; from here
                // on, control changes are written to the device.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Not gated by loadCompleted and not wrapped in try/catch, so the flash callback runs on
        /// every tap and any exception it throws goes back to the caller that raised the event.
        /// </summary>
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        private void tuningModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Ignores selection changes made while buildPage fills the picker, which would
                // otherwise resend the value just read from the device.
                if (loadCompleted)
                {
                    // The cast relies on the picker holding only PickerControlItem entries; a null
                    // selection makes the next line throw, and the catch only logs it, so nothing
                    // is sent.
                    var selectedItem = (PickerControlItem)tuningModeComboBox.SelectedItem;
                    App.SharedConnectedDevice.SetupTableData.AdjustmentType = selectedItem.ID;

                    // The setup table is updated before the write, so the local copy holds the new
                    // mode even if the callback fails.
                    ThreePartWriteCallback(0xE6, 0x88, (byte)App.SharedConnectedDevice.SetupTableData.AdjustmentType);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void fuelPostStartEnrichmentNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Converts back to tenths, so 2.5 becomes 25; Convert.ToInt32 rounds to the
                    // nearest integer, with halves going to the even one.
                    App.SharedConnectedDevice.SetupTableData.PostStartEnrichment = Convert.ToInt32(fuelPostStartEnrichmentNumericUpDown.Value * 10);
                    // Convert.ToByte throws OverflowException for results above 255 or below 0; a
                    // value of 30.0, for example, gives 300, which the setup table already holds
                    // when the catch logs the exception, and nothing is sent.
                    ThreePartWriteCallback(0xE6, 0x2B, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.PostStartEnrichment));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void fuelStartPrimePulseNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Unscaled; any fractional stepper value is rounded by Convert.ToInt32 before
                    // it is stored.
                    App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse = Convert.ToInt32(fuelStartPrimePulseNumericUpDown.Value);
                    // Values above 255 overflow Convert.ToByte and are only logged, after the
                    // setup table has already been changed.
                    ThreePartWriteCallback(0xE6, 0x04, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void acceleratorPumpTPSEnrichmentNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Converts back to tenths as the post-start enrichment handler does, so 4.5
                    // becomes 45.
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment = Convert.ToInt32(acceleratorPumpTPSEnrichmentNumericUpDown.Value * 10);
                    ThreePartWriteCallback(0xE6, 0x1B, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void acceleratorPumpTPSSensitivityNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Unscaled, rounded to the nearest integer by Convert.ToInt32.
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity = Convert.ToInt32(acceleratorPumpTPSSensitivityNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, 0x1A, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void acceleratorPumpTPSMaxRPMNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Converts RPM back to hundreds, so 3500 becomes 35; 3450 gives 34.5, which
                    // Convert.ToInt32 rounds to the even value 34.
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM = Convert.ToInt32(acceleratorPumpTPSMaxRPMNumericUpDown.Value / 100);
                    // A result above 255 hundreds overflows Convert.ToByte and is only logged,
                    // with the setup table already holding the new value.
                    ThreePartWriteCallback(0xE6, 0x1C, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
