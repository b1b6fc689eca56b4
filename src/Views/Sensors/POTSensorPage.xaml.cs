/*
 * Shows and edits a connected device's tuning POT sensor settings through an enable checkbox, a
 * type picker and a value stepper. buildPage reads the limit table of App.SharedConnectedDevice to
 * decide which controls are visible and enabled, and which items or range they offer. It then
 * fills the controls from the setup table. The change handlers write edits back to the setup table
 * and send them to the device through the three-byte write callback, but only once loadCompleted
 * is true, so updates made while building never trigger writes. A "ReloadPage" message, handled
 * only while the page is shown, rebuilds the page, and size changes switch the view model's column
 * layout between landscape and portrait.
 */
using MyApp.Helpers;
using MyApp.Models;
using MyApp.ViewModels;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;


namespace MyApp.Views.Sensors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class POTSensorPage : ContentPage
    {
        /// <summary>
        /// Last size seen. The constructor seeds it from Width and Height, which Xamarin.Forms
        /// reports as -1 before layout, so the first real allocation always counts as a change.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// Gate for every change handler. It is false while controls are being filled, so those
        /// updates are not written to the device, and it is set true only at the end of a build
        /// that did not throw.
        /// </summary>
        bool loadCompleted = false;
        Action FlashWriteCallback;
        /// <summary>
        /// Sends a three-byte write to the device. The handlers pass 230 first, then 14 for the POT
        /// type or 98 for the POT value, then the new value.
        /// </summary>
        Action<byte, byte, byte> ThreePartWriteCallback;
        Action BuildMenuCallback;
        /// <summary>
        /// Lets the picker's cancel path restore the previous selection without its own
        /// SelectedIndexChanged prompting again or writing.
        /// </summary>
        bool handleSelection = true;

        public POTSensorPage(Action flashWriteCallback, Action<byte, byte, byte> threePartWriteCallback, BaseViewModel vm, Action buildMenuCallback)
        {
            try
            {    
                InitializeComponent();
                FlashWriteCallback = flashWriteCallback;
                ThreePartWriteCallback = threePartWriteCallback;
                BuildMenuCallback = buildMenuCallback;
      
                width = Width;
                height = Height;

                // BindingContext must be set before UpdateLayout, which casts it to BaseViewModel
                // to set the column widths.
                BindingContext = vm;

                UpdateLayout();
                
                // buildPage is posted to the main thread rather than run inline, so it runs after
                // construction finishes. loadCompleted is still false at that point, so its
                // control updates write nothing.
                Device.BeginInvokeOnMainThread(() =>
                {
                    buildPage();
                });
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Each reload clears loadCompleted before the rebuild is posted, so resetting the
                // controls does not fire device writes. The subscription is keyed on this page and
                // removed when the page disappears.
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

                // Only a real size change re-runs UpdateLayout; repeated allocations with the same
                // size are ignored.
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

        private void UpdateLayout()
        {
            try
            {
                var vm = (BaseViewModel)BindingContext;

                // Landscape gets wider columns and start-aligned values, e.g. 800x480 gives
                // 200/100 and Start. Portrait such as 480x800 gives 115/50 and Center, and equal
                // sides count as portrait.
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
                // Controls are reset to visible, enabled and unchecked first, because the branches
                // below only ever hide or disable them, and a rebuild must not keep an earlier
                // state.
                activeSensorsTuningPotCheckBox.IsChecked = false;
                activeSensorsTuningPotCheckBox.IsVisible = true;
                activeSensorsTuningPotCheckBox.IsEnabled = true;
                tuningPOTTypeComboBox.IsEnabled = true;
                potRegisterNumericUpDown.IsEnabled = true;
          
                // A limit pair of 255 and 255 means the type setting is not supported, so the
                // picker is hidden.
                if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax == 255)
                {
                    tuningPOTTypeComboBox.IsVisible = false;
                }
                else
                {
                    //sensor combo box
                    var tuningPOTTypeData = new List<PickerControlItem>
                    {
                        new PickerControlItem(1, "Injector (1 Cr)"),
                        new PickerControlItem(2, "Timing (1 Cr)"),
                        new PickerControlItem(3, "Launch (3 Cr)"),
                        new PickerControlItem(4, "Retard (1 Cr)"),
                    };

                    // foreach evaluates its list once, so it keeps walking the original four items
                    // while the variable is replaced by filtered copies. For example, limits 1..2
                    // leave Injector and Timing.
                    foreach(var item in tuningPOTTypeData)
                    {
                        if(item.ID < App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin || item.ID > App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax)
                        {
                            tuningPOTTypeData = tuningPOTTypeData.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    tuningPOTTypeComboBox.ItemsSource = tuningPOTTypeData;
                    tuningPOTTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    tuningPOTTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");
                
                    // Preselect the item matching the stored type. If none matches, such as a
                    // stored 0 meaning disabled, fall back to the first allowed item, so that
                    // checking the box later has a type to use.
                    var potTypeItem = tuningPOTTypeData.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.POTSelectionType).FirstOrDefault();
                    if(potTypeItem != null)
                    {
                        tuningPOTTypeComboBox.SelectedItem = potTypeItem;
                    }
                    else if (tuningPOTTypeData.Count > 0)
                    {
                        tuningPOTTypeComboBox.SelectedItem = tuningPOTTypeData[0];
                    }
               
                    // A single allowed type leaves nothing to choose, so the picker stays shown
                    // but locked.
                    if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax)
                    {
                        tuningPOTTypeComboBox.IsEnabled = false;
                    }
                }


                // The same 255/255 pair marks the value as unsupported, so the stepper is hidden.
                if (App.SharedConnectedDevice.LimitTableData.POTValueMin == 255 && App.SharedConnectedDevice.LimitTableData.POTValueMax == 255)
                {
                    potRegisterNumericUpDown.IsVisible = false;
                }
                else
                {
                    //sensor value stepper
                    potRegisterNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.POTValue;

                    if(App.SharedConnectedDevice.LimitTableData.POTValueMin == App.SharedConnectedDevice.LimitTableData.POTValueMax)
                    {
                        potRegisterNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        // The range is applied only when min and max differ. When they are equal,
                        // the stepper keeps its existing range and is disabled instead.
                        potRegisterNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.POTValueMin;
                        potRegisterNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.POTValueMax;
                    }
                }

                //check box
                var potCounter = 0;
                var potLimitTectionTypeMin = 0;
                var potLimitTectionTypeMax = 1;

                //if both == 255 the POT system connected to the selected device doesn't support the additional POT sensor user settings.
                if(App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax == 255)
                {
                    activeSensorsTuningPotCheckBox.IsVisible = false;
                }
                //if both == 0 the POT system can't be enabled or disabled via the software
                else if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == 0 && App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax == 0)
                {
                    activeSensorsTuningPotCheckBox.IsEnabled = false;
                }
                else
                {
                    // The stored type and the limits are reduced to 0/1 flags. A stored type above
                    // 0 means checked, a limit min above 0 means the sensor cannot be turned off,
                    // and a limit max below 1 means it cannot be turned on.
                    if (App.SharedConnectedDevice.SetupTableData.POTSelectionType > 0)
                    {
                        potCounter = 1;
                    }

                    if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin > 0)
                    {
                        potLimitTectionTypeMin = 1;
                    }

                    if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax < 1)
                    {
                        potLimitTectionTypeMax = 0;
                    }
                    
                    //counter only be either 0 or 1, set the checkbox to Match that counter value
                    switch (potCounter)
                    {
                        case 0: 
                            activeSensorsTuningPotCheckBox.IsChecked = false;
                            break;
                        case 1:
                            activeSensorsTuningPotCheckBox.IsChecked = true;
                            break;
                    }

                    //disable the check box if min and max values for the current device are equal
                    //meaning that 0 == 0, always off, or 1 == 1, always on
                    if (potLimitTectionTypeMin == potLimitTectionTypeMax)
                    {
                        switch (potLimitTectionTypeMin)
                        {
                            case 0:
                                activeSensorsTuningPotCheckBox.IsEnabled = false;
                                break;
                            case 1:
                                activeSensorsTuningPotCheckBox.IsEnabled = false;
                                break;
                            default:
                                break;
                        }
                    }

                    // Only this branch applies the on/off visibility rule. In the 255/255 and 0/0
                    // cases, the picker and stepper keep the visibility set above.
                    SetTuningPotSensorLayout();
                }

                // Reached only if nothing above threw. After an exception the page stays unloaded
                // and ignores edits until the next reload.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void flashWrite_Tapped(System.Object sender, System.EventArgs e)
        {
            // Unlike the other members, this has no exception handling; it only forwards the tap
            // to the callback supplied by the page's creator.
            FlashWriteCallback.Invoke();
        }

        //called from building page
        public void SetTuningPotSensorLayout()
        {
            try
            {
                //0 is disabled (SetupTableData.POTSelectionType)
                //1 is enabled (SetupTableData.POTSelectionType)

                //hide all other options so it prevent writing to the device
                if (App.SharedConnectedDevice.SetupTableData.POTSelectionType > 0)
                {
                    tuningPOTTypeComboBox.IsVisible = !(App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax == 255);
                    potRegisterNumericUpDown.IsVisible = !(App.SharedConnectedDevice.LimitTableData.POTValueMin == 255 && App.SharedConnectedDevice.LimitTableData.POTValueMax == 255);
                }
                else
                {
                    tuningPOTTypeComboBox.IsVisible = false;
                    potRegisterNumericUpDown.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #region
        //enable disable sensor checkbox handler
        private void activeSensorsTuningPotCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                //if you are not loading
                if (loadCompleted == true)
                {
                    // Checking the box takes the ID of the picker's current item, and unchecking
                    // stores 0. With no item selected, the cast yields null and reading ID throws;
                    // the exception is tracked and nothing is written. The write happens before
                    // the relayout and the menu rebuild.
                    App.SharedConnectedDevice.SetupTableData.POTSelectionType = activeSensorsTuningPotCheckBox.IsChecked ? ((PickerControlItem)tuningPOTTypeComboBox.SelectedItem).ID : (short)0;
                    ThreePartWriteCallback.Invoke((byte)230, (byte)14, (byte)App.SharedConnectedDevice.SetupTableData.POTSelectionType);
                    SetTuningPotSensorLayout();
                    BuildMenuCallback.Invoke();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void tuningPOTTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                //if you are not loading
                if (loadCompleted == true)
                {
                    if(handleSelection == true)
                    {
                        // The prompt runs asynchronously, so this handler returns before the user
                        // answers. The new selection already shows in the picker, but it is not
                        // written until the user chooses OK.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                        
                            var answer = await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel");

                            if (answer)
                            {
                                var item = (PickerControlItem)tuningPOTTypeComboBox.SelectedItem;
                                App.SharedConnectedDevice.SetupTableData.POTSelectionType = item.ID;
                                ThreePartWriteCallback.Invoke((byte)230, (byte)14, (byte)App.SharedConnectedDevice.SetupTableData.POTSelectionType);
                            }
                            else
                            {
                                //because the combo box selection changed we should handle the reversion without invoking the selectionIndexChanged event
                                handleSelection = false;

                                //user has clicked cancel, the function will alter the registry to whatever the user originally chose. 
                                var tuningPOTTypeData = (List<PickerControlItem>)tuningPOTTypeComboBox.ItemsSource;
                                // Restoring the stored type raises SelectedIndexChanged
                                // synchronously. That nested call sees handleSelection false,
                                // skips the prompt, and its own reset re-arms the flag. If the
                                // stored type is not in the list, FirstOrDefault gives null and
                                // the picker is left with no selection.
                                tuningPOTTypeComboBox.SelectedItem = tuningPOTTypeData.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.POTSelectionType).FirstOrDefault();
                               
                            }
                        });
                    }
                    // Runs on every loaded call, right after the prompt is posted. During the
                    // revert's nested call, this is what re-arms the prompt for later user
                    // changes.
                    handleSelection = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void potRegisterNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                //if you are not loading
                if (loadCompleted == true)
                {
                    // Convert.ToInt32 rounds the stepper's double to the nearest integer, with
                    // halves going to the even number. The setup table is updated before the byte
                    // conversion, so a value outside 0..255 makes Convert.ToByte throw after the
                    // stored value has changed, and no write is sent.
                    App.SharedConnectedDevice.SetupTableData.POTValue = Convert.ToInt32(potRegisterNumericUpDown.Value);
                    ThreePartWriteCallback.Invoke((byte)230, (byte)98, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.POTValue));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion

    }
}
