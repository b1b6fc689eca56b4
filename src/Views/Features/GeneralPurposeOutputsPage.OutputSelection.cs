/*
 * Fills the general-purpose output editor from the connected device's setup table whenever one of
 * ten outputs is chosen in the output picker. SetSelectedGPType matches the picked item's ID to
 * one of the records GP1 to GP10 and passes that record's pin index, type ID and limits through
 * four steps: the pin label, the settings-type picker, SetOutputSettingsDisplay, then
 * SetGPOutputValues. SetGPOutputValues turns the stored raw limits into display units chosen by
 * the type ID and writes them into the min and max numeric controls. Both methods catch every
 * exception and report it to App Center instead of letting it reach the caller.
 */
using MyApp.Helpers;
using MyApp.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    public partial class GeneralPurposeOutputsPage : ContentPage
    {
        /// <summary>
        /// Reads the current output picker selection; if nothing is selected the cast yields null,
        /// reading its ID throws, and the catch records it after the pin label has already been
        /// blanked.
        /// </summary>
        private void SetSelectedGPType()
        {
            try
            {
                var selectedGP = (PickerControlItem)outputSelectedComboBox.SelectedItem;
                // Blanked first so a stale pin text never survives; for an ID outside 1 to 10 no
                // branch runs and the label stays empty while the other controls keep their old
                // values.
                selectedOutputPinIndexLabel.Text = "";

                // All ten branches run the same four calls in the same order, differing only in
                // which GP record they read; a change to one branch has to be repeated in the
                // other nine.
                if (selectedGP.ID == 1)
                {
                    // The label is handed to the helper together with the record's pin index, so
                    // the pin text comes from there rather than from this method.
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP1.PinIndex, selectedOutputPinIndexLabel);
                    // FirstOrDefault gives null when no entry in tmpOutputSettingTypesList has the
                    // record's TypeID, which leaves the settings picker with no selection rather
                    // than throwing.
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP1.TypeID).FirstOrDefault();
                    // Runs before SetGPOutputValues on purpose: that method writes only when both
                    // numeric controls are visible, so the visibility left by this call decides
                    // whether the limits get shown.
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP1.PinIndex, App.SharedConnectedDevice.SetupTableData.GP1.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP1.LowLimit, App.SharedConnectedDevice.SetupTableData.GP1.HighLimit, App.SharedConnectedDevice.SetupTableData.GP1.TypeID);
                }
                else if (selectedGP.ID == 2)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP2.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP2.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP2.PinIndex, App.SharedConnectedDevice.SetupTableData.GP2.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP2.LowLimit, App.SharedConnectedDevice.SetupTableData.GP2.HighLimit, App.SharedConnectedDevice.SetupTableData.GP2.TypeID);
                }
                else if (selectedGP.ID == 3)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP3.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP3.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP3.PinIndex, App.SharedConnectedDevice.SetupTableData.GP3.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP3.LowLimit, App.SharedConnectedDevice.SetupTableData.GP3.HighLimit, App.SharedConnectedDevice.SetupTableData.GP3.TypeID);
                }
                else if (selectedGP.ID == 4)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP4.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP4.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP4.PinIndex, App.SharedConnectedDevice.SetupTableData.GP4.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP4.LowLimit, App.SharedConnectedDevice.SetupTableData.GP4.HighLimit, App.SharedConnectedDevice.SetupTableData.GP4.TypeID);
                }
                else if (selectedGP.ID == 5)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP5.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP5.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP5.PinIndex, App.SharedConnectedDevice.SetupTableData.GP5.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP5.LowLimit, App.SharedConnectedDevice.SetupTableData.GP5.HighLimit, App.SharedConnectedDevice.SetupTableData.GP5.TypeID);
                }
                else if (selectedGP.ID == 6)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP6.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP6.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP6.PinIndex, App.SharedConnectedDevice.SetupTableData.GP6.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP6.LowLimit, App.SharedConnectedDevice.SetupTableData.GP6.HighLimit, App.SharedConnectedDevice.SetupTableData.GP6.TypeID);
                }
                else if (selectedGP.ID == 7)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP7.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP7.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP7.PinIndex, App.SharedConnectedDevice.SetupTableData.GP7.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP7.LowLimit, App.SharedConnectedDevice.SetupTableData.GP7.HighLimit, App.SharedConnectedDevice.SetupTableData.GP7.TypeID);
                }
                else if (selectedGP.ID == 8)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP8.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP8.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP8.PinIndex, App.SharedConnectedDevice.SetupTableData.GP8.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP8.LowLimit, App.SharedConnectedDevice.SetupTableData.GP8.HighLimit, App.SharedConnectedDevice.SetupTableData.GP8.TypeID);
                }
                else if (selectedGP.ID == 9)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP9.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP9.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP9.PinIndex, App.SharedConnectedDevice.SetupTableData.GP9.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP9.LowLimit, App.SharedConnectedDevice.SetupTableData.GP9.HighLimit, App.SharedConnectedDevice.SetupTableData.GP9.TypeID);
                }
                else if (selectedGP.ID == 10)
                {
                    DeviceHelper.DetermeGPDriverOutput(App.SharedConnectedDevice.SetupTableData.GP10.PinIndex, selectedOutputPinIndexLabel);
                    outputSelectedSettingsComboBox.SelectedItem = tmpOutputSettingTypesList.Where(i => i.ID == App.SharedConnectedDevice.SetupTableData.GP10.TypeID).FirstOrDefault();
                    SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP10.PinIndex, App.SharedConnectedDevice.SetupTableData.GP10.TypeID);
                    SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP10.LowLimit, App.SharedConnectedDevice.SetupTableData.GP10.HighLimit, App.SharedConnectedDevice.SetupTableData.GP10.TypeID);
                }
            }
            catch (Exception ex)
            {
                // Errors are only reported here, so the page keeps whatever the branch had set
                // before the failure.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Converts a raw low/high limit pair into display units using the scale tied to typeID and
        /// writes the results into the min and max controls. Type IDs outside 1 to 12 match no case
        /// and leave both controls unchanged.
        /// </summary>
        public void SetGPOutputValues(int lowLimit, int highLimit, short typeID)
        {
            try
            {
                // When either control is hidden nothing is written at all, so a hidden control
                // keeps its previous value.
                if (outputSettingsMinNumericUpDown.IsVisible && outputSettingsMaxNumericUpDown.IsVisible)
                {
                    switch (typeID)
                    {
                        case 1: // RPM, Scale=100
                            // The product is taken in int arithmetic before conversion; a raw
                            // limit of 30 shows as 3000.
                            outputSettingsMinNumericUpDown.Value = Convert.ToDouble(lowLimit * 100);
                            outputSettingsMaxNumericUpDown.Value = Convert.ToDouble(highLimit * 100);
                            break;
                        case 2: // CURRENT(mA), Scale=0.1
                            // Divides by 10 in double arithmetic so tenths survive; raw 125 shows
                            // as 12.5.
                            outputSettingsMinNumericUpDown.Value = Convert.ToDouble(lowLimit) / 10;
                            outputSettingsMaxNumericUpDown.Value = Convert.ToDouble(highLimit) / 10;
                            break;
                        case 3: // VOLT, Scale= / 255 * 100
                            // Dividing by 2.55 maps the 0 to 255 range onto 0 to 100; raw 255
                            // shows as 100 and raw 128 as about 50.196, with no rounding applied.
                            outputSettingsMinNumericUpDown.Value = Convert.ToDouble(lowLimit) / 2.55;
                            outputSettingsMaxNumericUpDown.Value = Convert.ToDouble(highLimit) / 2.55;
                            break;
                        case 4: // TEMPerature, Scale=-40C
                            // Removes a 40 offset so raw 0 shows as -40 and raw 65 as 25; the
                            // clamp only has an effect for negative raw limits, which would
                            // otherwise go below -40.
                            outputSettingsMinNumericUpDown.Value = lowLimit - 40 < -40 ? -40 : lowLimit - 40;
                            outputSettingsMaxNumericUpDown.Value = highLimit - 40 < -40 ? -40 : highLimit - 40;
                            break;
                        case 5: // DIFFerence, Scale=-40C
                            // Uses exactly the same offset and clamp as case 4.
                            outputSettingsMinNumericUpDown.Value = lowLimit - 40 < -40 ? -40 : lowLimit - 40;
                            outputSettingsMaxNumericUpDown.Value = highLimit - 40 < -40 ? -40 : highLimit - 40;
                            break;
                        case 6: // PERCent, Scale= / 255 * 100
                            // Uses the same 0 to 255 onto 0 to 100 mapping as case 3.
                            outputSettingsMinNumericUpDown.Value = Convert.ToDouble(lowLimit) / 2.55;
                            outputSettingsMaxNumericUpDown.Value = Convert.ToDouble(highLimit) / 2.55;
                            break;
                        case 7: // PWM, Scale=0.1
                            outputSettingsMinNumericUpDown.Value = Convert.ToDouble(lowLimit) / 10;
                            outputSettingsMaxNumericUpDown.Value = Convert.ToDouble(highLimit) / 10;
                            break;
                        case 8: // PRESSURE, Scale= / 231.81
                            // Divides by 231.81 and rounds to two decimals; raw 2318 gives
                            // 9.99957, which shows as 10.
                            outputSettingsMinNumericUpDown.Value = Math.Round(Convert.ToDouble(lowLimit) / 231.81, 2);
                            outputSettingsMaxNumericUpDown.Value = Math.Round(Convert.ToDouble(highLimit) / 231.81, 2);
                            break;
                        case 9: // VOLUME, Scale = FuelSensorValue(litres to one voltage) convert to (volumn) litres
                            // Works out to raw * FuelSensorValue / 2550, rounded to one decimal
                            // with Math.Round's default round-half-to-even. With FuelSensorValue
                            // 600 the divisor is 255 / 60 = 4.25, so raw 255 shows as 60 and raw
                            // 128 as 30.1. A FuelSensorValue of 0 makes the divisor infinite in
                            // double arithmetic, so the shown value becomes 0 rather than
                            // throwing.
                            outputSettingsMinNumericUpDown.Value = Math.Round(Convert.ToDouble(Convert.ToDouble(lowLimit) / Convert.ToDouble(Convert.ToDouble(Convert.ToDouble(255) / (App.SharedConnectedDevice.SetupTableData.FuelSensorValue / 10.0)))), 1);
                            // Uses the same FuelSensorValue divisor as the minimum, so both limits
                            // share one scale.
                            outputSettingsMaxNumericUpDown.Value = Math.Round(Convert.ToDouble(Convert.ToDouble(highLimit) / Convert.ToDouble(Convert.ToDouble(Convert.ToDouble(255) / (App.SharedConnectedDevice.SetupTableData.FuelSensorValue / 10.0)))), 1);
                            break;
                        case 10: // CURRENT, Scale=1
                            // Raw limits are shown unchanged.
                            outputSettingsMinNumericUpDown.Value = lowLimit;
                            outputSettingsMaxNumericUpDown.Value = highLimit;
                            break;
                        case 11: // FREQUENCY, Scale=1
                            // Frequency limits are also shown unchanged.
                            outputSettingsMinNumericUpDown.Value = lowLimit;
                            outputSettingsMaxNumericUpDown.Value = highLimit;
                            break;
                        case 12: // PARAM, Scale=0.1
                            // Tenths scale, the same as cases 2 and 7; raw 37 shows as 3.7.
                            outputSettingsMinNumericUpDown.Value = Convert.ToDouble(lowLimit) / 10;
                            outputSettingsMaxNumericUpDown.Value = Convert.ToDouble(highLimit) / 10;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part-way can leave the minimum updated and the maximum still holding
                // its old value.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
