/*
 * Pushes accelerator-pump settings from the page's controls into the shared device's setup table
 * and writes each one to the device. Each value handler acts only once loadCompleted is true. It
 * stores the converted control value on App.SharedConnectedDevice.SetupTableData, then passes a
 * byte of it to ThreePartWriteCallback with 230 and a number that differs per setting. The
 * pump-type handler also calls SetAcceleratorPump, which shows or hides the MAP and TPS group
 * boxes. Exceptions are reported through App Center Crashes and not rethrown.
 */
using System;
using Xamarin.Forms;
using MyApp.Models;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views.Features
{
    public partial class FuelStartAndACCTimingPage : ContentPage
    {
        private void acceleratorPumpTPSStrokesNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                // While loadCompleted is false, a control change updates neither the setup table
                // nor the device.
                if (loadCompleted)
                {
                    // Convert.ToInt32 rounds to the nearest integer with halves going to even, so
                    // 2.5 becomes 2 and 3.5 becomes 4.
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes = Convert.ToInt32(acceleratorPumpTPSStrokesNumericUpDown.Value);
                    // Convert.ToByte throws outside 0–255. The table field is already assigned by
                    // then, so on overflow the table holds the new value but nothing is written.
                    ThreePartWriteCallback(230,
                                   120,
                                   Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes));
                }
            }
            catch (Exception ex)
            {
                // The error is swallowed, so the control keeps showing the new value even if the
                // write failed.
                Crashes.TrackError(ex);
            }
        }

        private void acceleratorVacuumPumpEnrichmentNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The setting is stored in tenths, for example 2.5 becomes 25. The byte limit
                    // then caps the control at 25.5.
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment = Convert.ToInt32(acceleratorVacuumPumpEnrichmentNumericUpDown.Value * 10);
                    ThreePartWriteCallback(230,
                                   24,
                                   Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void acceleratorPumpVacuumSensitivityNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity = Convert.ToInt32(acceleratorPumpVacuumSensitivityNumericUpDown.Value);
                    ThreePartWriteCallback(230,
                                  23,
                                  Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void acceleratorPumpVacuumMaxRPMNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // The setting is stored in hundreds of RPM. For example 6500 becomes 65, while
                    // 6550 gives 65.5, which rounds to even as 66.
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM = Convert.ToInt32(acceleratorPumpVacuumMaxRPMNumericUpDown.Value / 100);
                    ThreePartWriteCallback(230,
                                   25,
                                   Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void acceleratorPumpVacuumStrokesNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes = Convert.ToInt32(acceleratorPumpVacuumStrokesNumericUpDown.Value);
                    // Vacuum strokes use 121, next to the 120 used for TPS strokes.
                    ThreePartWriteCallback(230,
                                121,
                                Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void acceleratorPumpTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // With no selection the cast yields null and reading ID throws, so the catch
                    // reports it and nothing is written.
                    PickerControlItem pickerControlItem = (PickerControlItem)acceleratorPumpTypeComboBox.SelectedItem;
                    App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType = pickerControlItem.ID;
                    // Unlike the numeric handlers, this narrows with a cast rather than
                    // Convert.ToByte.
                    ThreePartWriteCallback(230,
                                     37,
                                     (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType);
                    // The visibility is refreshed after the write so the group boxes match the
                    // newly chosen type.
                    SetAcceleratorPump();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The MAP and TPS group boxes always share one visibility. Both are shown only when the
        /// picker is visible and its selected item has an ID above zero.
        /// </summary>
        public void SetAcceleratorPump()
        {
            try
            {
                // A hidden picker hides both boxes whatever its selection.
                if (acceleratorPumpTypeComboBox.IsVisible == false)
                {
                    acceleratorPumpMAPGroupBox.IsVisible = false;
                    acceleratorPumpTPSGroupBox.IsVisible = false;
                }
                else
                {
                    PickerControlItem pickerControlItem = (PickerControlItem)acceleratorPumpTypeComboBox.SelectedItem;
                    // No selection, or an ID of zero or below, hides both boxes.
                    if (pickerControlItem != null && pickerControlItem.ID > 0)
                    {
                        acceleratorPumpMAPGroupBox.IsVisible = true;
                        acceleratorPumpTPSGroupBox.IsVisible = true;
                    }
                    else
                    {
                        acceleratorPumpMAPGroupBox.IsVisible = false;
                        acceleratorPumpTPSGroupBox.IsVisible = false;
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
