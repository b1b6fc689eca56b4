/*
 * Shows and edits the MAP sensor settings of App.SharedConnectedDevice. LimitTableData decides
 * whether each control is hidden, disabled or bounded, and SetupTableData supplies the current
 * values. buildPage fills the controls, and the event handlers write each user change back through
 * ThreePartWriteCallback while also updating SetupTableData. The loadCompleted flag keeps the
 * handlers silent while code, rather than the user, is setting control values. The page rebuilds
 * itself when a "ReloadPage" message arrives while it is showing, and it resizes the view model's
 * column widths whenever its size changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MyApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapSensorPage : ContentPage
    {
        #region Constructors

        /// <summary>
        /// The three callbacks are stored and later invoked by the handlers. flashWriteCallback
        /// runs on a flash-write tap, threePartWriteCallback sends a three-byte write, and
        /// buildMenuCallback runs after the MAP sensor on/off state changes. vm becomes the
        /// BindingContext, which UpdateLayout casts back to BaseViewModel.
        /// </summary>
        public MapSensorPage(System.Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, MyApp.ViewModels.BaseViewModel vm, System.Action buildMenuCallback)
        {
            try
            {
                // Must run first, because buildPage and UpdateLayout use the named controls that
                // the XAML creates.
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;
                // Records the size the page reports before layout. OnSizeAllocated then compares
                // the real size against it, and a difference triggers UpdateLayout.
                width = Width;
                height = Height;
                // BindingContext has to be set before UpdateLayout, which casts it to
                // BaseViewModel to set the column widths.
                BindingContext = vm;
                UpdateLayout();
                
                // buildPage is queued on the main thread rather than called inline, so the control
                // changes happen on the UI thread after the constructor returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch (Exception ex)
            {
                // Every handler in this page reports exceptions to App Center and swallows them,
                // so a failure leaves the page partly built instead of crashing.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Subscribes only while the page is visible; OnDisappearing removes the
                // subscription, so a hidden page does not rebuild and repeat visits do not stack
                // handlers.
                MessagingCenter.Subscribe<Object, Object>(this, "ReloadPage", (sender, args) =>
                {
                    // Clearing the flag before the rebuild means that buildPage resetting
                    // checkboxes, picker and numeric values does not fire writes back to the
                    // device; buildPage sets it true again at its end.
                    loadCompleted = false;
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
                // Removes the subscription made in OnAppearing, using the same sender and argument
                // types and the same message name.
                MessagingCenter.Unsubscribe<object, object>(this, "ReloadPage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {

                base.OnSizeAllocated(width, height);

                // Only a real size change recomputes the column widths, so repeated layout passes
                // at the same size do nothing.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void UpdateLayout()
        {
            try
            {
                var vm = (MyApp.ViewModels.BaseViewModel)BindingContext;

                // Landscape (wider than tall) gets wide columns with start-aligned values.
                // Portrait, including a square size where width equals height, gets narrow columns
                // with centred values. For example, 800×480 gives 200/100, and 480×800 gives
                // 115/50.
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
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion

        #region Methods

        public void buildPage()
        {
            try
            {
                // Every control starts from a known default (unchecked, visible, enabled) so that
                // a rebuild after "ReloadPage" does not keep settings from the previous build. The
                // branches below only switch these defaults off.
                activeSensorsMapCheckBox.IsChecked = false;
                activeSensorsMapFilteredCheckbox.IsChecked = false;
                activeSensorsMapCheckBox.IsVisible = true;
                activeSensorsMapCheckBox.IsEnabled = true;
                activeSensorsMapFilteredCheckbox.IsEnabled = true;
                activeSensorsMapButton.IsEnabled = true;

                // When both limits are 255, the MAP sensor checkbox is hidden. When both are 0, it
                // is shown but disabled, along with its dependent controls. Any other pair shows
                // the device's current mode.
                if (App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == 255 && App.SharedConnectedDevice.LimitTableData.MapSensorModeMax == 255)
                {
                    activeSensorsMapCheckBox.IsVisible = false;
                }
                else if (App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == App.SharedConnectedDevice.LimitTableData.MapSensorModeMax && App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == 0)
                {
                    activeSensorsMapCheckBox.IsEnabled = false;
                    activeSensorsMapFilteredCheckbox.IsVisible = false;
                    activeSensorsMapButton.IsVisible = false;
                }
                else
                {
                    // MapSensorMode maps to the two checkboxes: 0 means both unchecked with the
                    // filtered box and map button hidden, 1 means only the main box is checked,
                    // and 2 means both are checked. Any other value leaves the defaults set above.
                    switch (App.SharedConnectedDevice.SetupTableData.MapSensorMode)
                    {
                        case 0:
                            activeSensorsMapCheckBox.IsChecked = false;
                            activeSensorsMapFilteredCheckbox.IsChecked = false;
                            activeSensorsMapFilteredCheckbox.IsVisible = false;
                            activeSensorsMapButton.IsVisible = false;
                            break;
                        case 1:
                            activeSensorsMapCheckBox.IsChecked = true;
                            activeSensorsMapFilteredCheckbox.IsChecked = false;
                            activeSensorsMapFilteredCheckbox.IsVisible = true;
                            activeSensorsMapButton.IsVisible = true;
                            break;
                        case 2:
                            activeSensorsMapCheckBox.IsChecked = true;
                            activeSensorsMapFilteredCheckbox.IsChecked = true;
                            activeSensorsMapFilteredCheckbox.IsVisible = true;
                            activeSensorsMapButton.IsVisible = true;
                            break;

                    }

                    //Set MAP Sensor enabled
                    if (App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == App.SharedConnectedDevice.LimitTableData.MapSensorModeMax)
                    {
                        switch (App.SharedConnectedDevice.LimitTableData.MapSensorModeMin)
                        {
                            case 0:
                                {
                                    activeSensorsMapCheckBox.IsEnabled = false;
                                    activeSensorsMapFilteredCheckbox.IsEnabled = false;
                                    activeSensorsMapButton.IsEnabled = false;
                                    break;
                                }
                            case 1:
                                {
                                    activeSensorsMapCheckBox.IsEnabled = false;
                                    activeSensorsMapFilteredCheckbox.IsEnabled = false;
                                    activeSensorsMapButton.IsEnabled = true;
                                    break;
                                }
                            case 2:
                                {
                                    activeSensorsMapCheckBox.IsEnabled = false;
                                    activeSensorsMapFilteredCheckbox.IsEnabled = false;
                                    activeSensorsMapButton.IsEnabled = true;
                                    break;
                                }
                        }

                    }
   
                }

                // Follows the same 255/255 and 0/0 pattern as the MAP sensor checkbox. Otherwise
                // the checkbox mirrors SetupTableData.OnboardMapSensor, and it is enabled only
                // when fixed limits equal 1.
                if (App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin == 255 && App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax == 255)
                {
                    onboardMapSensorCheckBox.IsVisible = false;
                }
                else if (App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin == App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax && App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin == 0)
                {
                    onboardMapSensorCheckBox.IsEnabled = false;
                }
                else
                {
                    if (!App.SharedConnectedDevice.SetupTableData.OnboardMapSensor)
                    {
                        onboardMapSensorCheckBox.IsChecked = false;
                    }
                    else
                    {
                        onboardMapSensorCheckBox.IsChecked = true;
                    }

                    if (App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin == App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax)
                    {
                        switch (App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax)
                        {
                            case 0:
                                {

                                    onboardMapSensorCheckBox.IsEnabled = false;
                                    break;
                                }
                            case 1:
                                { 

                                    onboardMapSensorCheckBox.IsEnabled = true;
                                    break;
                                }
                        }

                    }
                }

                // Type 70 is the "Custom" entry in the picker list below. The map button shows
                // only for that type, and only when the MapScale limits are not both 255.
                // setupMapScale later resets this visibility based on the picker's selection.
                if (App.SharedConnectedDevice.SetupTableData.MapSensorType == 70)
                {
                    if (App.SharedConnectedDevice.LimitTableData.MapScaleMin == App.SharedConnectedDevice.LimitTableData.MapScaleMax && App.SharedConnectedDevice.LimitTableData.MapScaleMin == 255)
                    {
                        activeSensorsMapButton.IsVisible = false;
                    }
                    else
                    {
                        activeSensorsMapButton.IsVisible = true;
                    }
                }
                else
                {
                    activeSensorsMapButton.IsVisible = false;
                }

                //Start Engine Configuration
                {
                    // Runs before the picker is refilled below, so setupMapScale inside it reads
                    // whatever item the picker currently holds. setupMapScale is run again at the
                    // numeric range setup once the selection is set.
                    SetMapSensorLayout();

                    if (App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.MapSensorTypeMax == 255)
                    {
                        engineConfigurationMapSensorTypeComboBox.IsVisible = false;
                    }
                    else
                    {
                        //Set Map Sensor Type Dropdown
                        List<PickerControlItem> mapSensorTypes = new List<PickerControlItem>();
                        mapSensorTypes.Add(new PickerControlItem(11, "1.1 Bar"));
                        mapSensorTypes.Add(new PickerControlItem(25, "2.5 Bar"));
						mapSensorTypes.Add(new PickerControlItem(30, "3.0 Bar"));
                        mapSensorTypes.Add(new PickerControlItem(40, "4.0 Bar"));
						mapSensorTypes.Add(new PickerControlItem(70, "Custom"));

                        foreach (PickerControlItem item in mapSensorTypes)
                        {
                            // foreach walks the list that existed when the loop started; each
                            // removal builds a new list and reassigns the variable, so the
                            // enumeration is not disturbed. For example, limits 25..40 keep 2.5,
                            // 3.0 and 4.0 Bar.
                            if (item.ID < App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.MapSensorTypeMax)
                            {
                                mapSensorTypes = mapSensorTypes.Where(t => t.ID != item.ID).ToList();
                            }
                        }
                        engineConfigurationMapSensorTypeComboBox.ItemsSource = mapSensorTypes;
                        engineConfigurationMapSensorTypeComboBox.ItemDisplayBinding = new Binding("Description");
                        engineConfigurationMapSensorTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");
                        // Selects the entry matching the device's current type. If that type was
                        // filtered out or is unknown, the first remaining entry is used, or null
                        // if the limits removed every entry.
                        PickerControlItem item1 = mapSensorTypes.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.MapSensorType).FirstOrDefault();
                        if (item1 != null)
                        {
                            engineConfigurationMapSensorTypeComboBox.SelectedItem = item1;
                        }
                        else
                        {
                            engineConfigurationMapSensorTypeComboBox.SelectedItem = mapSensorTypes.FirstOrDefault();
                        }


                        // Equal limits leave exactly one permitted type, so the picker is locked.
                        if (App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin == App.SharedConnectedDevice.LimitTableData.MapSensorTypeMax)
                        {
                            engineConfigurationMapSensorTypeComboBox.IsEnabled = false;
                        }
                    }

                    if (App.SharedConnectedDevice.LimitTableData.MapScaleMin == 255 && App.SharedConnectedDevice.LimitTableData.MapScaleMax == 255)
                    {
                        engineConfigurationMapRangeNumericUpDown.IsVisible = false;
                    }
                    else
                    {
                        // With equal limits the control is disabled and keeps its existing bounds.
                        // Otherwise the bounds come straight from LimitTableData.
                        if (App.SharedConnectedDevice.LimitTableData.MapScaleMin == App.SharedConnectedDevice.LimitTableData.MapScaleMax)
                        {
                            engineConfigurationMapRangeNumericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            engineConfigurationMapRangeNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MapScaleMin;
                            engineConfigurationMapRangeNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MapScaleMax;
                        }

                        //Set Map Sensor Range Numeric Updown
                        engineConfigurationMapRangeNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MapScale) / 10.0f;

                        // Applies the type-specific maximum and, if the device type differs from
                        // the selected entry, resets the value. This runs while loadCompleted is
                        // still false, which is the case in which setupMapScale writes MapScale
                        // itself.
                        setupMapScale();

                    }

                    if (App.SharedConnectedDevice.LimitTableData.MapSyncToothMin == 255 && App.SharedConnectedDevice.LimitTableData.MapSyncToothMax == 255)
                    {
                        engineConfigurationMapTeethNumericUpDown.IsVisible = false;
                    }
                    else
                    {
                        // Same pattern as the range control: disabled if the limits are equal,
                        // otherwise bounded by MapSyncToothMin and MapSyncToothMax.
                        if (App.SharedConnectedDevice.LimitTableData.MapSyncToothMin == App.SharedConnectedDevice.LimitTableData.MapSyncToothMax)
                        {
                            engineConfigurationMapTeethNumericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            engineConfigurationMapTeethNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MapSyncToothMin;
                            engineConfigurationMapTeethNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MapSyncToothMax;
                        }

                        //Set Map Sensor Teeth Numeric Updown
                        engineConfigurationMapTeethNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.MapSyncTooth;
                    }
                }
                //End Engine Configuration
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                // If an exception reaches here, loadCompleted is not set to true, so the handlers
                // go on ignoring control changes until a later successful build.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        void flashWrite_Tapped(object sender, System.EventArgs e)
        {
            // Delegates entirely to the constructor's callback; this page does no work of its own
            // for a flash write.
            FlashWriteCallback();
        }
		
        /// <summary>
        /// Narrows the range control to the selected sensor type and shows the map button only for
        /// Custom. It needs the picker's SelectedItem to be a PickerControlItem; if the selection
        /// is null, reading ID throws and the exception is logged. Callers are buildPage,
        /// SetMapSensorLayout and the picker's change handler.
        /// </summary>
        public void setupMapScale()
        {
            try
            {
                //Set default to be hidden
                activeSensorsMapButton.IsVisible = false;

                //Set and Limit the numeric range based on the combobox
                PickerControlItem mapSensortype = ((PickerControlItem)(engineConfigurationMapSensorTypeComboBox.SelectedItem));

                // Each type sets Maximum to its own bar value. If Minimum already equals that
                // value, the range has a single point and the control is disabled. For example,
                // type 30 with Minimum 3.0 is disabled; with Minimum 1.0 it is enabled over
                // 1.0..3.0.
                switch (mapSensortype.ID)
                {
                    case 11: //1.1 BAR
                        {
                            if (engineConfigurationMapRangeNumericUpDown.Minimum == 1.1)
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = false;
                            }
                            else
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = true;
                                engineConfigurationMapRangeNumericUpDown.Maximum = 1.1;
                            }
                            break;
                        }
                    case 25: //2.5 BAR
                        {
                            if (engineConfigurationMapRangeNumericUpDown.Minimum == 2.5)
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = false;
                            }
                            else
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = true;
                                engineConfigurationMapRangeNumericUpDown.Maximum = Convert.ToDouble(2.5f);
                            }

                            break;
                        }
                    case 30: //3.0 BAR
                        {
                            if (engineConfigurationMapRangeNumericUpDown.Minimum == 3.0)
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = false;
                            }
                            else
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = true;
                                engineConfigurationMapRangeNumericUpDown.Maximum = 3.0;
                            }

                            break;
                        }
                    case 40: //4.0 BAR
                        {
                            if (engineConfigurationMapRangeNumericUpDown.Minimum == Convert.ToDouble(4.0f))
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = false;
                            }
                            else
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = true;
                                engineConfigurationMapRangeNumericUpDown.Maximum = Convert.ToDouble(4.0f);
                            }
                            break;
                        }
                    case 70: //Custom
                        {
                            if (engineConfigurationMapRangeNumericUpDown.Minimum == 7.0)
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = false;
                            }
                            else
                            {
                                engineConfigurationMapRangeNumericUpDown.IsEnabled = true;
                                engineConfigurationMapRangeNumericUpDown.Maximum = Convert.ToDouble(7.0f);
                            }
                            activeSensorsMapButton.IsVisible = true;
                            break;
                        }
                }

                // Runs only when the picker disagrees with the device's stored type, which is the
                // case during a user change because the picker handler calls this before updating
                // MapSensorType. The value resets to the type's own scale, for example ID 40 gives
                // 4.0.
                if (App.SharedConnectedDevice.SetupTableData.MapSensorType != mapSensortype.ID)
                {
                    engineConfigurationMapRangeNumericUpDown.Value = Convert.ToDouble(mapSensortype.ID) / 10;

                    //Write the changes to the device
                    if (loadCompleted == false)
                    {
                        App.SharedConnectedDevice.SetupTableData.MapScale = Convert.ToInt32(engineConfigurationMapRangeNumericUpDown.Value * 10.0f);
                        ThreePartWriteCallback(0xE6, 0x53, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MapScale));
                    }

                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows the dependent controls only when the MAP sensor checkbox is checked, while still
        /// hiding any control whose limits are both 255. Unchecked hides them all, including the
        /// map button. It then calls setupMapScale, which may show the map button again for the
        /// Custom type.
        /// </summary>
        public void SetMapSensorLayout()
        {
            try
            {
                if (activeSensorsMapCheckBox.IsChecked)
                {
                    activeSensorsMapFilteredCheckbox.IsVisible = true;
                    onboardMapSensorCheckBox.IsVisible = !(App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin == 255 && App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax == 255);
                    engineConfigurationMapSensorTypeComboBox.IsVisible = !(App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.MapSensorTypeMax == 255);
                    engineConfigurationMapRangeNumericUpDown.IsVisible = !(App.SharedConnectedDevice.LimitTableData.MapScaleMin == 255 && App.SharedConnectedDevice.LimitTableData.MapScaleMax == 255);
                    engineConfigurationMapTeethNumericUpDown.IsVisible = !(App.SharedConnectedDevice.LimitTableData.MapSyncToothMin == 255 && App.SharedConnectedDevice.LimitTableData.MapSyncToothMax == 255);
				}
                else
                {
                    activeSensorsMapFilteredCheckbox.IsVisible = false;
                    onboardMapSensorCheckBox.IsVisible = false;
                    engineConfigurationMapSensorTypeComboBox.IsVisible = false;
                    activeSensorsMapButton.IsVisible = false;
                    engineConfigurationMapRangeNumericUpDown.IsVisible = false;
                    engineConfigurationMapTeethNumericUpDown.IsVisible = false;
				}
				
                setupMapScale();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion

       

        #region Map Configuration
        private void activeSensorsMapButton_Tapped(object sender, EventArgs e)
        {
            try
            {

                // Muted while the calibration control is set up, so assigning Value and bounds
                // here does not also fire that control's ValueChanged write.
                loadCompleted = false;

                mapCalibrationValveNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MapCalibrateValueMin;
                mapCalibrationValveNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MapCalibrateValueMax;

                // The device's stored value is clamped into the limits, and only a clamped value
                // is written back. For example, with limits 10..50 and a stored 60, the control
                // shows 50, SetupTableData becomes 50, and 50 is sent. A value already in range is
                // shown without a write.
                if (App.SharedConnectedDevice.SetupTableData.MapCalibrateValue < App.SharedConnectedDevice.LimitTableData.MapCalibrateValueMin)
                {
                    mapCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.LimitTableData.MapCalibrateValueMin;
                    App.SharedConnectedDevice.SetupTableData.MapCalibrateValue = Convert.ToInt32(mapCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, 0x34, (byte)App.SharedConnectedDevice.SetupTableData.MapCalibrateValue);
                }
                else if (App.SharedConnectedDevice.SetupTableData.MapCalibrateValue > App.SharedConnectedDevice.LimitTableData.MapCalibrateValueMax)
                {
                    mapCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.LimitTableData.MapCalibrateValueMax;
                    App.SharedConnectedDevice.SetupTableData.MapCalibrateValue = Convert.ToInt32(mapCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, 0x34, (byte)App.SharedConnectedDevice.SetupTableData.MapCalibrateValue);
                }
                else
                {
                    mapCalibrationValveNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.MapCalibrateValue;
                }

                // After this point, changes in the dialog are written immediately by the
                // calibration ValueChanged handler.
                mapCalibrationDialog.IsVisible = true;
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void activeSensorsMapCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                // Acts only on user changes, because buildPage toggles this checkbox while
                // loadCompleted is false.
                if (loadCompleted)
                {
                    if (activeSensorsMapCheckBox.IsChecked)
                    {
                        ThreePartWriteCallback(0xE6, 0x09, (byte)1);
                        App.SharedConnectedDevice.SetupTableData.MapSensorMode = 1;
                    }
                    else
                    {
                        // Unchecking the filtered box first fires its own handler, which writes
                        // mode 1 if it was checked. The write of 0 on the next line then leaves
                        // the device and SetupTableData in mode 0.
                        activeSensorsMapFilteredCheckbox.IsChecked = false;
                        ThreePartWriteCallback(0xE6, 0x09, (byte)0);
                        App.SharedConnectedDevice.SetupTableData.MapSensorMode = 0;
                    }

                    // Refreshes which dependent controls are visible, then lets the owner rebuild
                    // its menu, since the sensor's on/off state changed.
                    SetMapSensorLayout();
                    BuildMenuCallback();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void activeSensorsMapFilteredCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The filtered box chooses between modes 2 and 1. It is only visible while the
                    // main box is checked, so mode 0 is never sent from here.
                    if (activeSensorsMapFilteredCheckbox.IsChecked)
                    {
                        ThreePartWriteCallback(0xE6, 0x09, (byte)2);
                        App.SharedConnectedDevice.SetupTableData.MapSensorMode = 2;
                    }
                    else
                    {
                        ThreePartWriteCallback(0xE6, 0x09, (byte)1);
                        App.SharedConnectedDevice.SetupTableData.MapSensorMode = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void mapCalibrationValveNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The numeric value is rounded to an int, and then truncated to a byte by the
                    // cast for the write.
                    App.SharedConnectedDevice.SetupTableData.MapCalibrateValue = Convert.ToInt32(mapCalibrationValveNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, 0x34, (byte)App.SharedConnectedDevice.SetupTableData.MapCalibrateValue);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void closeMapCalibration_Tapped(object sender, System.EventArgs e)
        {
            // Close and Done both only hide the dialog; every calibration change was already
            // written as it was made.
            mapCalibrationDialog.IsVisible = false;
        }

        private void doneMapCalibration_Tapped(object sender, System.EventArgs e)
        {
            mapCalibrationDialog.IsVisible = false;
        }
        #endregion

        private void engineConfigurationMapSensorTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {

                // setupMapScale must run while SetupTableData still holds the old type, because
                // its type comparison is what resets the range value. Updating MapSensorType first
                // would skip that reset.
                if (loadCompleted)
                {
                    PickerControlItem item = (PickerControlItem)engineConfigurationMapSensorTypeComboBox.SelectedItem;
                    setupMapScale();
                    App.SharedConnectedDevice.SetupTableData.MapSensorType = item.ID;
                    ThreePartWriteCallback(0xE6, 0x3D, (byte)App.SharedConnectedDevice.SetupTableData.MapSensorType);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void engineConfigurationMapRangeNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Converts back to tenths; for example, 2.5 becomes 25. Convert.ToByte throws
                    // for a result above 255, and the catch then skips the write while MapScale
                    // keeps the new value.
                    App.SharedConnectedDevice.SetupTableData.MapScale = Convert.ToInt32(engineConfigurationMapRangeNumericUpDown.Value * 10.0f);
                    ThreePartWriteCallback(0xE6, 0x53, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MapScale));
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void engineConfigurationMapTeethNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The tooth count is rounded to an int. Above 255, Convert.ToByte throws, and
                    // the write is skipped after SetupTableData has already been updated.
                    App.SharedConnectedDevice.SetupTableData.MapSyncTooth = Convert.ToInt32(engineConfigurationMapTeethNumericUpDown.Value);
                    ThreePartWriteCallback(0xE6, 0x64, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MapSyncTooth));
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The last size handled by OnSizeAllocated, compared against each new allocation so the
        /// column widths are recomputed only on a change.
        /// </summary>
        double width = 0;
        double height = 0;

        /// <summary>
        /// Gate for every event handler that writes to the device. It is false while buildPage, a
        /// reload or the calibration-dialog setup changes controls in code, and true once the page
        /// reflects the device.
        /// </summary>
        bool loadCompleted = false;

        System.Action FlashWriteCallback;
        /// <summary>
        /// Takes three bytes per write. Every write on this page uses 0xE6 as the first byte, with
        /// the second byte choosing the setting and the third carrying the value.
        /// </summary>
        Action<byte, byte, byte> ThreePartWriteCallback;
        Action BuildMenuCallback;
    }
}
