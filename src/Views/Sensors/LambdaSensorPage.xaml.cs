/*
 * Shows and edits the lambda sensor settings of the connected device, which are read from the
 * shared device's limit table and setup table. The constructor stores three callbacks and the view
 * model, sizes the grid columns, and queues buildPage on the main thread. buildPage sets the
 * checkboxes and the band-type picker from the device data, then sets loadCompleted. The change
 * handlers act only after that flag is set: they write the new value through
 * ThreePartWriteCallback, update the setup table, and then refresh the layout or the menu. A
 * "ReloadPage" message, subscribed while the page is shown, clears the flag and rebuilds the page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using MyApp.ViewModels;
using System.Collections.Generic;
using MyApp.Models;
using System.Linq;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LambdaSensorPage : ContentPage
    {
        /// <summary>
        /// Last size applied to the column layout, kept so OnSizeAllocated can skip calls where the
        /// size has not changed.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// Stays false until buildPage finishes, so setting the controls from device data does not
        /// fire writes back to the device.
        /// </summary>
        bool loadCompleted;

        Action FlashWriteCallback;
        Action<byte, byte, byte> ThreePartWriteCallback;
        Action BuildMenuCallback;

        /// <summary>
        /// The view model must be a BaseViewModel, because UpdateLayout casts BindingContext to
        /// that type.
        /// </summary>
        public LambdaSensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {
                InitializeComponent();

                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;

                // The page has not been laid out yet, so these hold its unallocated size. The
                // first real OnSizeAllocated will differ from them and trigger a relayout.
                width = Width;
                height = Height;

                BindingContext = vm;

                UpdateLayout();

                // The build is queued on the main thread rather than run inside the constructor.
                // Its control changes happen while loadCompleted is still false.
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
                // The subscription is tied to visibility: OnDisappearing removes it, so only a
                // page on screen rebuilds on "ReloadPage".
                MessagingCenter.Subscribe<Object, Object>(this, "ReloadPage", (sender, args) =>
                {
                    // Cleared before the queued rebuild, so buildPage setting the controls does
                    // not send writes.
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
            try { MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage"); }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // Comparing against the stored size avoids rewriting the view-model column widths
                // on every layout pass with the same size.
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
                // Landscape means width is strictly greater than height. A square size, such as
                // 500 by 500, takes the narrower portrait columns.
                if (width > height)
                {
                    vm.NameColumnWidth = 200;
                    vm.ValueColumnWidth = 100;
                    vm.ValueColumnHorizontalTextAlignment = TextAlignment.Start.ToString();
                }
                else
                {
                    vm.NameColumnWidth = 115;
                    vm.ValueColumnWidth = 50;
                    vm.ValueColumnHorizontalTextAlignment = TextAlignment.Center.ToString();
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        public void buildPage()
        {
            try
            {
                // Every control starts from a known state on each rebuild, because a reload can
                // follow a session in which the user toggled them.
                activeSensorsLambdaCheckBox.IsChecked = false;
                activeSensorsLambdaShowGraphCheckBox.IsChecked = false;
                activeSensorsLambdaCheckBox.IsVisible = true;
                activeSensorsLambdaCheckBox.IsEnabled = true;
                activeSensorsLambdaShowGraphCheckBox.IsEnabled = true;

                // Both limits at 255 hide the active checkbox and the credit label entirely.
                if (App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax == 255)
                {
                    activeSensorsLambdaCheckBox.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
                else
                {
                    // A range fixed at 0 leaves the checkbox shown but disabled, with no graph
                    // option.
                    if (App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax && App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == 0)
                    {
                        activeSensorsLambdaCheckBox.IsEnabled = false;
                        activeSensorsLambdaShowGraphCheckBox.IsVisible = false;
                        creditLabel.IsVisible = false;
                    }
                    else
                    {
                        // Setup mode 0 means off, 1 means active, and 2 means active with graph.
                        // The credit label appears only with the graph. Other values keep the
                        // unchecked state set above.
                        switch (App.SharedConnectedDevice.SetupTableData.LambdaSensorMode)
                        {
                            case 0:
                                activeSensorsLambdaCheckBox.IsChecked = false;
                                activeSensorsLambdaShowGraphCheckBox.IsChecked = false;
                                activeSensorsLambdaShowGraphCheckBox.IsVisible = false;
                                creditLabel.IsVisible = false;
                                break;
                            case 1:
                                activeSensorsLambdaCheckBox.IsChecked = true;
                                activeSensorsLambdaShowGraphCheckBox.IsChecked = false;
                                activeSensorsLambdaShowGraphCheckBox.IsVisible = true;
                                creditLabel.IsVisible = false;
                                break;
                            case 2:
                                activeSensorsLambdaCheckBox.IsChecked = true;
                                activeSensorsLambdaShowGraphCheckBox.IsChecked = true;
                                activeSensorsLambdaShowGraphCheckBox.IsVisible = true;
                                creditLabel.IsVisible = true;
                                break;
                        }

                        // When the range is a single value, the user cannot change it, so both
                        // checkboxes are locked. The credit label still follows whether that fixed
                        // value includes the graph.
                        if (App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax)
                        {
                            switch (App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin)
                            {
                                case 0:
                                    activeSensorsLambdaCheckBox.IsEnabled = false;
                                    activeSensorsLambdaShowGraphCheckBox.IsEnabled = false;
                                    creditLabel.IsVisible = false;
                                    break;
                                case 1:
                                    activeSensorsLambdaCheckBox.IsEnabled = false;
                                    activeSensorsLambdaShowGraphCheckBox.IsEnabled = false;
                                    creditLabel.IsVisible = false;
                                    break;
                                case 2:
                                    activeSensorsLambdaCheckBox.IsEnabled = false;
                                    activeSensorsLambdaShowGraphCheckBox.IsEnabled = false;
                                    creditLabel.IsVisible = true;
                                    break;
                            }
                        }
                    }
                }

                // The same 255/255 convention as above hides the band-type picker.
                if (App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMax == 255)
                {
                    lambdaSensorInputTypeComboBox.IsVisible = false;
                }
                else
                {
                    List<PickerControlItem> items = new List<PickerControlItem>();
                    items.Add(new PickerControlItem(0, "1 Volt Narrow Band"));
                    items.Add(new PickerControlItem(1, "Volt Wide Band Positive"));
                    items.Add(new PickerControlItem(2, "Volt Wide Band Negative"));
                    // Reassigning items builds a new list rather than changing the one being
                    // enumerated, so the loop can filter safely. For example, with min 1 and max
                    // 2, item 0 is dropped and items 1 and 2 stay.
                    foreach(PickerControlItem item in items)
                    {
                        if (item.ID < App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMax)
                        {
                            items = items.Where(t => t.ID != item.ID).ToList();
                        }
                    }
                    
                    lambdaSensorInputTypeComboBox.ItemsSource = items;
                    lambdaSensorInputTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    lambdaSensorInputTypeComboBox.SetBinding(Picker.SelectedItemProperty, new Binding("ID"));

                    // Falls back to the first allowed item if the stored band type is outside the
                    // range. If no items remain, the selection is null.
                    var selectedItem = items.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType).FirstOrDefault();
                    if (selectedItem != null)
                        lambdaSensorInputTypeComboBox.SelectedItem = selectedItem;
                    else
                        lambdaSensorInputTypeComboBox.SelectedItem = items.FirstOrDefault();

                    // A single allowed band type is shown but cannot be changed.
                    if(App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin == App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMax)
                    {
                        lambdaSensorInputTypeComboBox.IsEnabled = false;
                    }
                }

                // Set last, so change events raised by the assignments above are ignored.
                loadCompleted = true;
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback();
        }

        /// <summary>
        /// Called after the active checkbox changes, to show or hide the dependent controls.
        /// Turning the sensor on keeps the picker hidden if the band-type limits are 255/255.
        /// </summary>
        public void SetLambdaSensorLayout()
        {
            try
            {
                if (activeSensorsLambdaCheckBox.IsChecked)
                {
                    lambdaSensorInputTypeComboBox.IsVisible = !(App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMax == 255);
                    activeSensorsLambdaShowGraphCheckBox.IsVisible = true;
                    // After activation the mode is 1, without the graph, so the credit label stays
                    // hidden.
                    creditLabel.IsVisible = false;
                }
                else
                {
                    lambdaSensorInputTypeComboBox.IsVisible = false;
                    activeSensorsLambdaShowGraphCheckBox.IsVisible = false;
                    creditLabel.IsVisible = false;
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        void activeSensorsLambdaCheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    if (activeSensorsLambdaCheckBox.IsChecked)
                    {
                        // The third argument is the new mode and matches the LambdaSensorMode
                        // value stored on the next line.
                        ThreePartWriteCallback(230, 8, 1);
                        App.SharedConnectedDevice.SetupTableData.LambdaSensorMode = 1;
                    }
                    else
                    {
                        // If the graph box was checked, this fires its handler, which writes mode
                        // 1 first. The write of 0 below comes afterwards, so the device and the
                        // setup table end at 0.
                        activeSensorsLambdaShowGraphCheckBox.IsChecked = false;
                        ThreePartWriteCallback(230, 8, 0);
                        App.SharedConnectedDevice.SetupTableData.LambdaSensorMode = 0;
                    }

                    SetLambdaSensorLayout();
                    // The menu is rebuilt after the setup table holds the new mode.
                    BuildMenuCallback();
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        void activeSensorsLambdaShowGraphCheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The graph mode needs the sensor to be active as well. Any other combination
                    // writes mode 1.
                    if (activeSensorsLambdaShowGraphCheckBox.IsChecked && activeSensorsLambdaCheckBox.IsChecked)
                    {
                        ThreePartWriteCallback(230, 8, 2);
                        App.SharedConnectedDevice.SetupTableData.LambdaSensorMode = 2;
                        creditLabel.IsVisible = true;
                    }
                    else
                    {
                        ThreePartWriteCallback(230, 8, 1);
                        App.SharedConnectedDevice.SetupTableData.LambdaSensorMode = 1;
                        creditLabel.IsVisible = false;
                    }

                    BuildMenuCallback();
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }

        void lambdaSensorInputTypeComboBox_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // If there is no selection, reading ID throws. The catch then reports the
                    // error without writing anything.
                    var LambdaSensorBandType = (PickerControlItem)lambdaSensorInputTypeComboBox.SelectedItem;

                    App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType = LambdaSensorBandType.ID;
                    // The setup table is updated before the write, and the byte sent is read back
                    // from it.
                    ThreePartWriteCallback(230, 117, (byte)App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType);
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }
    }
}
