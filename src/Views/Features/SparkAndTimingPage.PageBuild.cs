/*
 * Fills the spark and timing settings screen from the connected device's data and writes the
 * user's later changes back to it. buildPage reads App.SharedConnectedDevice: LimitTableData
 * decides whether each control is hidden (both limits 255), locked (min equals max) or ranged, and
 * SetupTableData supplies the current values and coil output pin indexes. buildPage sets
 * loadCompleted only after it has filled every control. Each change handler does nothing until
 * that flag is true, so filling the controls does not echo values back to the device. Handlers
 * update SetupTableData first and then pass the new value as a byte to ThreePartWriteCallback, and
 * the coil combination picker asks the user to confirm before it does either.
 */
using System;
using MyApp.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using MyApp.Helpers;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Features
{
    public partial class SparkAndTimingPage : ContentPage
    {
        /// <summary>
        /// Builds each section in turn with the same pattern. Any exception stops the build at that
        /// point and is reported through Crashes.TrackError. The remaining controls are then left
        /// untouched by this call, and loadCompleted is not set here.
        /// </summary>
        public void buildPage()
        {
            try
            {
                // When both limits are 255 the picker is hidden and never given items; the same
                // 255/255 check guards every section below.
                if (App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMin == 255 && App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMax == 255)
                {
                    coilCombinationTypeComboBox.IsVisible = false;
                }
                else
                {
                    // Full list of coil combination choices, keyed by the values stored in
                    // SetupTableData.CoilPackCombinationTypeID and trimmed to the device's range
                    // below.
                    List<PickerControlItem> pickerItems = new List<PickerControlItem>()
                    {
                        new PickerControlItem(0, "Not Used"),
                        new PickerControlItem(1, "Dual Distributor (8 Cr)"),
                        new PickerControlItem(2, "Single Distributor (4 Cr)"),
                        new PickerControlItem(3, "Wasted Spark Coil Pack (8 Cr)"),
                        new PickerControlItem(4, "Wasted Spark Coil Per Cylinder (12 Cr)"),
                        new PickerControlItem(5, "Full Sequential (14 Cr)")
                    };

                    // foreach keeps enumerating the list it started with, so reassigning
                    // pickerItems inside the loop builds a new filtered list without a
                    // collection-modified exception. For example, with min 1 and max 3, IDs 0, 4
                    // and 5 are removed, leaving three items.
                    foreach (PickerControlItem item in pickerItems)
                    {
                        if ((item.ID < App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMin) || (item.ID > App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMax))
                        {
                            pickerItems = pickerItems.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    // The picker shows each item's Description, while SelectedItem holds the item
                    // object itself; the handlers cast SelectedItem back to PickerControlItem to
                    // read its ID.
                    coilCombinationTypeComboBox.ItemsSource = pickerItems;
                    coilCombinationTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    coilCombinationTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    // Looks up the stored setting among the remaining items; the result is null
                    // when the stored ID was filtered out or is not in the list.
                    PickerControlItem selectedPickerItem = pickerItems.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID).FirstOrDefault();

                    if (selectedPickerItem != null)
                    {
                        coilCombinationTypeComboBox.SelectedItem = selectedPickerItem;
                    }
                    else
                    {
                        // Falls back to the first allowed item. If the range removed every item,
                        // FirstOrDefault gives null and nothing is selected. This only changes the
                        // display, because the handlers act only once loadCompleted is set at the
                        // end of this method.
                        coilCombinationTypeComboBox.SelectedItem = pickerItems.FirstOrDefault();
                    }

                    // With a single allowed value the picker still shows it but cannot be changed.
                    if (App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMin == App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMax)
                    {
                        coilCombinationTypeComboBox.IsEnabled = false;
                    }
                }


                // Crank sensor trigger type picker, built the same way as the coil combination
                // picker from CrankSensorTypeMin/Max and SetupTableData.CrankSensorType.
                if (App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMax == 255)
                {
                    triggerTypeComboBox.IsVisible = false;
                }
                else
                {
                    List<PickerControlItem> pickerItems = new List<PickerControlItem>();

                    pickerItems.Add(new PickerControlItem(0, "Off"));
                    pickerItems.Add(new PickerControlItem(1, "60-2"));
                    pickerItems.Add(new PickerControlItem(2, "36-2"));
                    pickerItems.Add(new PickerControlItem(3, "36-1"));

                    // Same in-loop reassignment as above; for example, limits 1 to 2 keep only
                    // "60-2" and "36-2".
                    foreach (PickerControlItem item in pickerItems)
                    {
                        if ((item.ID < App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMin) || (item.ID > App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMax))
                        {
                            pickerItems = pickerItems.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    triggerTypeComboBox.ItemsSource = pickerItems;
                    triggerTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    triggerTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    // A stored type outside the allowed range finds nothing here and falls through
                    // to the first remaining item.
                    PickerControlItem selectedPickerItem = pickerItems.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.CrankSensorType).FirstOrDefault();

                    if (selectedPickerItem != null)
                    {
                        triggerTypeComboBox.SelectedItem = selectedPickerItem;
                    }
                    else
                    {
                        triggerTypeComboBox.SelectedItem = pickerItems.FirstOrDefault();
                    }

                    if (App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMin == App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMax)
                    {
                        triggerTypeComboBox.IsEnabled = false;
                    }
                }


                // Numeric controls follow a simpler pattern: hidden on 255/255, otherwise given
                // the stored value, then either locked when min equals max or given the device
                // limits as Minimum and Maximum.
                if (App.SharedConnectedDevice.LimitTableData.GearTeethMin == 255 && App.SharedConnectedDevice.LimitTableData.GearTeethMax == 255)
                {
                    crankAngleSensorGearTeethNumericUpDown.IsVisible = false;
                }
                else
                {
                    crankAngleSensorGearTeethNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.GearTeeth;

                    // Equal limits lock the control at the stored value and leave its Minimum and
                    // Maximum as they were.
                    if (App.SharedConnectedDevice.LimitTableData.GearTeethMin == App.SharedConnectedDevice.LimitTableData.GearTeethMax)
                    {
                        crankAngleSensorGearTeethNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        // Only a range that actually varies is applied; for example, limits 24 to
                        // 60 let the user step anywhere within that span.
                        crankAngleSensorGearTeethNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.GearTeethMin;
                        crankAngleSensorGearTeethNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.GearTeethMax;
                    }
                }


                // Timing sensor control, same numeric pattern with TimingSensorMin/Max and
                // SetupTableData.TimingSensor.
                if (App.SharedConnectedDevice.LimitTableData.TimingSensorMin == 255 && App.SharedConnectedDevice.LimitTableData.TimingSensorMax == 255)
                {
                    crankAngleSensorTimingSensorNumericUpDown.IsVisible = false;
                }
                else
                {
                    crankAngleSensorTimingSensorNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.TimingSensor;

                    if (App.SharedConnectedDevice.LimitTableData.TimingSensorMin == App.SharedConnectedDevice.LimitTableData.TimingSensorMax)
                    {
                        crankAngleSensorTimingSensorNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        crankAngleSensorTimingSensorNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.TimingSensorMin;
                        crankAngleSensorTimingSensorNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.TimingSensorMax;
                    }
                }


                // The coil driver type is hidden in two cases: both limits are 255, or both limits
                // are 0. The second case matters because the list below has only IDs 1 and 2, so a
                // 0 to 0 range would filter it to nothing.
                if (App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMax == 255)
                {
                    coilDriverTriggerTypeComboBox.IsVisible = false;
                }
                else if ((App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin == App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMax) && (App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin == 0))
                {
                    coilDriverTriggerTypeComboBox.IsVisible = false;
                }
                else
                {
                    // Unlike the other pickers, this list has no entry with ID 0.
                    List<PickerControlItem> pickerItems = new List<PickerControlItem>()
                    {
                        new PickerControlItem(1, "Basic Coil – Use Coil Negative Drivers"),
                        new PickerControlItem(2, "Smart Coil – Use Positive Drivers")
                    };

                    foreach (PickerControlItem item in pickerItems)
                    {
                        if ((item.ID < App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin) || (item.ID > App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMax))
                        {
                            pickerItems = pickerItems.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    coilDriverTriggerTypeComboBox.ItemsSource = pickerItems;
                    coilDriverTriggerTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    coilDriverTriggerTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    // For example, limits 1 to 2 with a stored 2 select "Smart Coil", while a
                    // stored 0 falls through to the first item, "Basic Coil".
                    PickerControlItem selectedPickerItem = pickerItems.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.IgnitionCoilType).FirstOrDefault();

                    if (selectedPickerItem != null)
                    {
                        coilDriverTriggerTypeComboBox.SelectedItem = selectedPickerItem;
                    }
                    else
                    {
                        coilDriverTriggerTypeComboBox.SelectedItem = pickerItems.FirstOrDefault();
                    }

                    // Limits of 2 to 2 leave only the Smart Coil entry and disable the picker.
                    if (App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin == App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMax)
                    {
                        coilDriverTriggerTypeComboBox.IsEnabled = false;
                    }
                }


                // Maximum trailing control, same numeric pattern.
                if (App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMin == 255 && App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMax == 255)
                {
                    maximumTrailingNumericUpDown.IsVisible = false;
                }
                else
                {
                    maximumTrailingNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees;

                    if (App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMin == App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMax)
                    {
                        maximumTrailingNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        maximumTrailingNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMin;
                        maximumTrailingNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMax;
                    }
                }


                // Maximum timing control, same numeric pattern.
                if (App.SharedConnectedDevice.LimitTableData.MaximumTimingMin == 255 && App.SharedConnectedDevice.LimitTableData.MaximumTimingMax == 255)
                {
                    maximumTimingNumericUpDown.IsVisible = false;
                }
                else
                {
                    maximumTimingNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.MaximumTiming;

                    if (App.SharedConnectedDevice.LimitTableData.MaximumTimingMin == App.SharedConnectedDevice.LimitTableData.MaximumTimingMax)
                    {
                        maximumTimingNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        maximumTimingNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.MaximumTimingMin;
                        maximumTimingNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.MaximumTimingMax;
                    }
                }


                // Minimum coil charge time; the control shows the stored value divided by 10.
                if (App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMin == 255 && App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMax == 255)
                {
                    coilMinimumChargeTimeNumericUpDown.IsVisible = false;
                }
                else
                {
                    coilMinimumChargeTimeNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow) / 10;

                    if (App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMin == App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMax)
                    {
                        coilMinimumChargeTimeNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        coilMinimumChargeTimeNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMin;
                        coilMinimumChargeTimeNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMax;
                    }
                }


                // Maximum coil charge time, with the same one-tenth scaling as the minimum above:
                // a stored 60 shows as 6.
                if (App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMin == 255 && App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMax == 255)
                {
                    coilMaximumChargeTimeNumericUpDown.IsVisible = false;
                }
                else
                {
                    coilMaximumChargeTimeNumericUpDown.Value = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh) / 10;

                    if (App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMin == App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMax)
                    {
                        coilMaximumChargeTimeNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        coilMaximumChargeTimeNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMin;
                        coilMaximumChargeTimeNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMax;
                    }
                }


                // Vacuum timing split control, same numeric pattern except for the scaling below.
                if (App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMin == 255 && App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMax == 255)
                {
                    vacuumTimingSplitNumericUpDown.IsVisible = false;
                }
                else
                {
                    // The stored split is multiplied by 100 for display, so a stored 2 shows as
                    // 200.
                    vacuumTimingSplitNumericUpDown.Value = App.SharedConnectedDevice.SetupTableData.TimingGraphSplit * 100;

                    if (App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMin == App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMax)
                    {
                        vacuumTimingSplitNumericUpDown.IsEnabled = false;
                    }
                    else
                    {
                        vacuumTimingSplitNumericUpDown.Minimum = App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMin;
                        vacuumTimingSplitNumericUpDown.Maximum = App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMax;
                    }
                }


                // Timing calculation mode picker, built like the other pickers from
                // TimeTuningModeMin/Max and SetupTableData.TimeTuningMode.
                if (App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin == 255 && App.SharedConnectedDevice.LimitTableData.TimeTuningModeMax == 255)
                {
                    timingCalculationTypeComboBox.IsVisible = false;
                }
                else
                {
                    List<PickerControlItem> pickerItems = new List<PickerControlItem>()
                    {
                        new PickerControlItem(0, "Graph MAP"),
                        new PickerControlItem(1, "Graph MAP &TPS"),
                        new PickerControlItem(2, "Matrix MAP"),
                        new PickerControlItem(3, "Matrix TPS"),
                        new PickerControlItem(4, "Graph MAP & Matrix TPS")
                    };

                    // For example, limits 0 to 2 keep "Graph MAP", "Graph MAP &TPS" and "Matrix
                    // MAP".
                    foreach (PickerControlItem item in pickerItems)
                    {
                        if ((item.ID < App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin) || (item.ID > App.SharedConnectedDevice.LimitTableData.TimeTuningModeMax))
                        {
                            pickerItems = pickerItems.Where(t => t.ID != item.ID).ToList();
                        }
                    }

                    timingCalculationTypeComboBox.ItemsSource = pickerItems;
                    timingCalculationTypeComboBox.ItemDisplayBinding = new Binding("Description");
                    timingCalculationTypeComboBox.SetBinding(Picker.SelectedItemProperty, "ID");

                    PickerControlItem selectedPickerItem = pickerItems.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.TimeTuningMode).FirstOrDefault();

                    if (selectedPickerItem != null)
                    {
                        timingCalculationTypeComboBox.SelectedItem = selectedPickerItem;
                    }
                    else
                    {
                        timingCalculationTypeComboBox.SelectedItem = pickerItems.FirstOrDefault();
                    }

                    if (App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin == App.SharedConnectedDevice.LimitTableData.TimeTuningModeMax)
                    {
                        timingCalculationTypeComboBox.IsEnabled = false;
                    }
                }


                // Each of the eight coil outputs is handled alike: a pin index above 0 is passed
                // with its label to DeviceHelper.DetermeGPDriverOutput, and any other index hides
                // the label.
                if (App.SharedConnectedDevice.SetupTableData.Coil1PinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Coil1PinIndex, coilDriverOutput1PinIndexLabel);
                }
                else
                {
                    coilDriverOutput1PinIndexLabel.IsVisible = false;
                }

                if (App.SharedConnectedDevice.SetupTableData.Coil2PinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Coil2PinIndex, coilDriverOutput2PinIndexLabel);
                }
                else
                {
                    coilDriverOutput2PinIndexLabel.IsVisible = false;
                }

                if (App.SharedConnectedDevice.SetupTableData.Coil3PinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Coil3PinIndex, coilDriverOutput3PinIndexLabel);
                }
                else
                {
                    coilDriverOutput3PinIndexLabel.IsVisible = false;
                }

                if (App.SharedConnectedDevice.SetupTableData.Coil4PinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Coil4PinIndex, coilDriverOutput4PinIndexLabel);
                }
                else
                {
                    coilDriverOutput4PinIndexLabel.IsVisible = false;
                }

                if (App.SharedConnectedDevice.SetupTableData.Coil5PinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Coil5PinIndex, coilDriverOutput5PinIndexLabel);
                }
                else
                {
                    coilDriverOutput5PinIndexLabel.IsVisible = false;
                }

                if (App.SharedConnectedDevice.SetupTableData.Coil6PinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Coil6PinIndex, coilDriverOutput6PinIndexLabel);
                }
                else
                {
                    coilDriverOutput6PinIndexLabel.IsVisible = false;
                }

                if (App.SharedConnectedDevice.SetupTableData.Coil7PinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Coil7PinIndex, coilDriverOutput7PinIndexLabel);
                }
                else
                {
                    coilDriverOutput7PinIndexLabel.IsVisible = false;
                }

                if (App.SharedConnectedDevice.SetupTableData.Coil8PinIndex > 0)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.Coil8PinIndex, coilDriverOutput8PinIndexLabel);
                }
                else
                {
                    coilDriverOutput8PinIndexLabel.IsVisible = false;
                }

                // Set last, so the change handlers start writing only once every section above has
                // been filled without an exception.
                loadCompleted = true;
            }
            catch (Exception ex)
            {
                // The exception is reported and swallowed, and the page stays open with whatever
                // was filled so far.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Forwards the tap to FlashWriteCallback with no arguments and no exception handling of
        /// its own.
        /// </summary>
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            FlashWriteCallback.Invoke();
        }

        /// <summary>
        /// Changing the coil combination asks for confirmation before anything is written.
        /// handleSelection lets this handler tell a user change apart from the revert it makes
        /// itself after Cancel.
        /// </summary>
        private void coilCombinationTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Ignores every change raised before buildPage has finished, including those
                // caused by setting ItemsSource and SelectedItem there.
                if (loadCompleted)
                {
                    if (handleSelection)
                    {
                        // BeginInvokeOnMainThread only queues the dialog, so the assignment to
                        // handleSelection further down runs before the user answers.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // DisplayAlert returns true for Ok and false for Cancel.
                            if (await DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel"))
                            {
                                PickerControlItem selectedItem = (PickerControlItem)coilCombinationTypeComboBox.SelectedItem;
                                // Updates the stored setup before sending, so this ID is what a
                                // later Cancel reverts to.
                                App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID = selectedItem.ID;

                                // Sends the new ID as a byte after the fixed codes 230 and 86; the
                                // IDs here run from 0 to 5, so the cast keeps the value.
                                ThreePartWriteCallback.Invoke(230, 86, (byte)App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID);
                            }
                            else
                            {
                                // Cleared first, so the SelectedItem change below re-enters this
                                // handler without showing the dialog again.
                                handleSelection = false;

                                List<PickerControlItem> pickerItems = (List<PickerControlItem>)coilCombinationTypeComboBox.ItemsSource;
                                // Restores the previous choice from SetupTableData. Trace: the
                                // stored ID is 2, the user picks 4 and cancels. handleSelection
                                // becomes false, the selection goes back to 2, and the nested call
                                // skips the prompt and sets handleSelection back to true.
                                coilCombinationTypeComboBox.SelectedItem = pickerItems.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID).FirstOrDefault();
                            }
                        });
                    }

                    // Runs on every call after loading, whether or not the dialog was shown, which
                    // re-arms the prompt for the next user change.
                    handleSelection = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The crank sensor type is written as soon as it changes, with no confirmation.
        /// </summary>
        private void triggerTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Same loadCompleted guard as the coil combination handler.
                if (loadCompleted)
                {
                    // A null SelectedItem here would throw inside the try and be reported by
                    // Crashes.TrackError, and nothing would be written.
                    PickerControlItem selectedItem = (PickerControlItem)triggerTypeComboBox.SelectedItem;
                    App.SharedConnectedDevice.SetupTableData.CrankSensorType = selectedItem.ID;

                    // The fixed codes 230 and 159 precede the new sensor type byte.
                    ThreePartWriteCallback.Invoke(230, 159, (byte)App.SharedConnectedDevice.SetupTableData.CrankSensorType);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Stores and sends the gear tooth count each time the control's value changes after
        /// loading.
        /// </summary>
        private void crankAngleSensorGearTeethNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.GearTeeth = Convert.ToInt32(crankAngleSensorGearTeethNumericUpDown.Value);
                    // Convert.ToByte throws OverflowException for counts outside 0 to 255. That is
                    // caught below and nothing is sent, while SetupTableData keeps the count
                    // assigned on the previous line.
                    ThreePartWriteCallback.Invoke(230, 1, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.GearTeeth));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Timing sensor changes are stored and sent the same way as the gear teeth, with 230 and 0
        /// as the fixed codes.
        /// </summary>
        private void crankAngleSensorTimingSensorNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.TimingSensor = Convert.ToInt32(crankAngleSensorTimingSensorNumericUpDown.Value);
                    // Same 0 to 255 limit from Convert.ToByte as for the gear teeth.
                    ThreePartWriteCallback.Invoke(230, 0, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.TimingSensor));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
