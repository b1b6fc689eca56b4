/*
 * Event handlers for the ignition settings on the spark and timing page. Each one copies a
 * control's value into the shared device's SetupTableData and sends it through
 * ThreePartWriteCallback as three bytes: 230, a code for that setting, and the value. Every
 * handler returns early while loadCompleted is false. Any exception, including a value outside
 * 0–255 rejected by Convert.ToByte, goes to Crashes.TrackError instead of reaching the UI. The
 * coil driver picker asks for confirmation first, and uses handleSelection to restore the old
 * choice without asking again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using Xamarin.Forms;

namespace MyApp.Views.Features
{
    public partial class SparkAndTimingPage : ContentPage
    {
        /// <summary>
        /// The alert is queued on the main thread, so this method returns before the user answers,
        /// and SelectedItem already shows the new choice meanwhile.
        /// </summary>
        private void coilDriverTriggerTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!this.loadCompleted)
                    return;
                // When handleSelection is false, the call came from the cancel branch restoring
                // the old item, so no alert is shown.
                if (this.handleSelection)
                    Device.BeginInvokeOnMainThread((Action) (async () =>
                    {
                        if (await this.DisplayAlert("WARNING", "The setting you are about to change will alter the Input or Output positions of your connections which may damage the ECU or your components on the engine. It is strongly advised to disconnect the output connectors from the ECU and confirm that wiring on your Engine correlates to the connections printed from the GP Layout in the software. If you don't want to change the setting on the device then click the CANCEL button. If you like to change the setting in the software, click the OK button.", "Ok", "Cancel"))
                        {
                            // On OK, the new item's ID becomes IgnitionCoilType and is written
                            // under code 2.
                            PickerControlItem selectedItem = (PickerControlItem) this.coilDriverTriggerTypeComboBox.SelectedItem;
                            App.SharedConnectedDevice.SetupTableData.IgnitionCoilType = selectedItem.ID;
                            this.ThreePartWriteCallback((byte) 230, (byte) 2, (byte) App.SharedConnectedDevice.SetupTableData.IgnitionCoilType);
                        }
                        else
                        {
                            // On Cancel, the flag is cleared before SelectedItem is assigned,
                            // because that assignment raises this handler again and would
                            // otherwise show the alert a second time. The picker returns to the
                            // item whose ID matches the stored IgnitionCoilType; FirstOrDefault
                            // gives null if none matches.
                            this.handleSelection = false;
                            IEnumerable<PickerControlItem> source = (IEnumerable<PickerControlItem>) (List<PickerControlItem>) this.coilDriverTriggerTypeComboBox.ItemsSource;
                            this.coilDriverTriggerTypeComboBox.SelectedItem = (object) source.Where<PickerControlItem>((Func<PickerControlItem, bool>) (i => i.ID == App.SharedConnectedDevice.SetupTableData.IgnitionCoilType)).FirstOrDefault<PickerControlItem>();
                        }
                    }));
                // This runs right after the alert is queued, not after the answer, so it also
                // re-arms the flag at the end of the re-entrant call made by the cancel branch.
                this.handleSelection = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void maximumTrailingNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (!this.loadCompleted)
                    return;
                // Degrees are stored as a whole number and sent under code 64; if the write
                // throws, SetupTableData already holds the new value.
                App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees = Convert.ToInt32(this.maximumTrailingNumericUpDown.Value);
                this.ThreePartWriteCallback((byte) 230, (byte) 64, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void maximumTimingNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (!this.loadCompleted)
                    return;
                // Stored as a whole number and sent under code 62.
                App.SharedConnectedDevice.SetupTableData.MaximumTiming = Convert.ToInt32(this.maximumTimingNumericUpDown.Value);
                this.ThreePartWriteCallback((byte) 230, (byte) 62, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.MaximumTiming));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void coilMaximumChargeTimeNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (!this.loadCompleted)
                    return;
                // Stored and sent in tenths, so 3.5 on the control becomes 35 under code 82.
                // Values above 25.5 no longer fit in a byte and throw in Convert.ToByte.
                App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh = Convert.ToInt32(this.coilMaximumChargeTimeNumericUpDown.Value * 10.0);
                this.ThreePartWriteCallback((byte) 230, (byte) 82, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void vacuumTimingSplitNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (!this.loadCompleted)
                    return;
                // Stored in hundreds, so 1500 becomes 15, sent under code 60. Convert.ToInt32
                // rounds halves to even, so 1250 gives 12 and 1550 gives 16.
                App.SharedConnectedDevice.SetupTableData.TimingGraphSplit = Convert.ToInt32(this.vacuumTimingSplitNumericUpDown.Value / 100.0);
                this.ThreePartWriteCallback((byte) 230, (byte) 60, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.TimingGraphSplit));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void timingCalculationTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!this.loadCompleted)
                    return;
                // The picker's ID goes straight into TimeTuningMode and is sent under code 109.
                // BuildMenuCallback runs only after the write is requested, and is skipped if
                // either step throws.
                PickerControlItem selectedItem = (PickerControlItem) this.timingCalculationTypeComboBox.SelectedItem;
                App.SharedConnectedDevice.SetupTableData.TimeTuningMode = selectedItem.ID;
                this.ThreePartWriteCallback((byte) 230, (byte) 109, (byte) App.SharedConnectedDevice.SetupTableData.TimeTuningMode);
                this.BuildMenuCallback();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void coilMinimumChargeTimeNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (!this.loadCompleted)
                    return;
                // Uses the same tenths scaling as the maximum charge time, sent under code 92, so
                // 2.0 becomes 20.
                App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow = Convert.ToInt32(this.coilMinimumChargeTimeNumericUpDown.Value * 10.0);
                this.ThreePartWriteCallback((byte) 230, (byte) 92, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
