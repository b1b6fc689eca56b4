/*
 * Event handlers for a settings page that turn stepper values into bytes, store them on the shared
 * connected device's setup table and pass each byte to ThreePartWriteCallback with two fixed
 * leading arguments. Every handler first checks loadCompleted, so nothing is stored or written
 * until the page has loaded; the two that edit the high limit and the VTech TPS value also require
 * blockChanging to be false. The high-limit handler combines two pickers: one picks the scaling
 * rule and the other picks which of ten GP outputs receives the result. Any exception, including a
 * conversion overflow, is reported to App Center Crashes and then dropped, so the device is left
 * unchanged.
 */
using MyApp.Models;
using MyApp.Services;
using MyApp.ViewModels.Features;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views.Features
{
    public partial class GeneralPurposeOutputsPage : ContentPage
    {
        /// <summary>
        /// Sets the high limit of the chosen GP output. The setting picker's ID picks how the
        /// stepper value is scaled to a byte, and the output picker's ID picks which GP entry and
        /// which write argument receive it.
        /// </summary>
        private void outputSettingsMaxNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            
            try
            {
                // Skipping while blockChanging is true lets the page set the stepper in code
                // without the change being sent back to the device.
                if (loadCompleted && !blockChanging)
                {
                    // A setting ID outside 0–12 leaves this at 0, and 0 is then written as the
                    // limit.
                    byte maxV = 0;

                    // Convert.ToByte rounds a double to the nearest whole number, with halves
                    // going to the even one. It throws OverflowException for results below 0 or
                    // above 255, and the catch below then stops the whole update. A null
                    // SelectedItem throws in the same way.
                    switch (((PickerControlItem)outputSelectedSettingsComboBox.SelectedItem).ID)
                    {
                        case 0:
                            maxV = Convert.ToByte(0);
                            break;
                        case 1:
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value / 100);
                            break;
                        case 2:
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value * 10);
                            break;
                        case 3:
                            // Maps 0–100 onto 0–255. For example, 40 × 2.55 gives about 102 and
                            // 100 gives 255.
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value * 2.55);
                            break;
                        case 4:
                            // Shifts the value up by 40, so a value of 60 is stored as 100. Any
                            // value above 215 overflows.
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value + 40);
                            break;
                        case 5:
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value + 40);
                            break;
                        case 6:
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value * 2.55);
                            break;
                        case 7:
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value * 10);
                            break;
                        case 8:
                            // The result is rounded before conversion. A value of 1.1 gives
                            // 254.991, which becomes 255, while 1.2 gives about 278.2 and
                            // overflows.
                            maxV = Convert.ToByte(Math.Round((Convert.ToDouble(outputSettingsMaxNumericUpDown.Value) * 231.81)));
                            break;
                        case 9:
                            // The scale is 255 divided by a tenth of FuelSensorValue. With
                            // FuelSensorValue 50 the scale is 255 / 5.0 = 51, so a stepper value
                            // of 2 gives 102. When FuelSensorValue is 0 the division gives
                            // infinity or NaN, and Convert.ToByte throws on either.
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value * Convert.ToDouble(Convert.ToDouble(255) / (((double)App.SharedConnectedDevice.SetupTableData.FuelSensorValue) / 10)));
                            break;
                        case 10:
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value);
                            break;
                        case 11:
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value);
                            break;
                        case 12:
                            maxV = Convert.ToByte(outputSettingsMaxNumericUpDown.Value * 10);
                            break;
                    }

                    // Output IDs 1–10 map to GP1–GP10, and the second write argument grows by 4
                    // per output, from 73 for GP1 to 109 for GP10. Any other ID writes nothing.
                    switch (((PickerControlItem)outputSelectedComboBox.SelectedItem).ID)
                    {
                        case 1:
                            // The write is sent only when the new limit differs from the stored
                            // one, so repeated events with the same value do not send the same
                            // write again.
                            if (App.SharedConnectedDevice.SetupTableData.GP1.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP1.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 73, Convert.ToByte(maxV));
                            }
                            break;
                        case 2:
                            if (App.SharedConnectedDevice.SetupTableData.GP2.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP2.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 77, Convert.ToByte(maxV));
                            }
                            break;
                        case 3:
                            if (App.SharedConnectedDevice.SetupTableData.GP3.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP3.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 81, Convert.ToByte(maxV));
                            }
                            break;
                        case 4:
                            if (App.SharedConnectedDevice.SetupTableData.GP4.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP4.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 85, Convert.ToByte(maxV));
                            }
                            break;
                        case 5:
                            if (App.SharedConnectedDevice.SetupTableData.GP5.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP5.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 89, Convert.ToByte(maxV));
                            }
                            break;
                        case 6:
                            if (App.SharedConnectedDevice.SetupTableData.GP6.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP6.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 93, Convert.ToByte(maxV));
                            }
                            break;
                        case 7:
                            if (App.SharedConnectedDevice.SetupTableData.GP7.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP7.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 97, Convert.ToByte(maxV));
                            }
                            break;
                        case 8:
                            if (App.SharedConnectedDevice.SetupTableData.GP8.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP8.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 101, Convert.ToByte(maxV));
                            }
                            break;
                        case 9:
                            if (App.SharedConnectedDevice.SetupTableData.GP9.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP9.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 105, Convert.ToByte(maxV));
                            }
                            break;
                        case 10:
                            if (App.SharedConnectedDevice.SetupTableData.GP10.HighLimit != Convert.ToInt32(maxV))
                            {
                                App.SharedConnectedDevice.SetupTableData.GP10.HighLimit = Convert.ToInt32(maxV);
                                ThreePartWriteCallback((byte)236, 109, Convert.ToByte(maxV));
                            }
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure above ends here, whether a bad picker selection, a byte overflow
                // or an error from the write call, and the handler returns without rethrowing.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Scales a 0–100 stepper value to 0–255 and writes it. For example, 40 becomes 102.
        /// </summary>
        private void vTecTPSNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted && !blockChanging)
                {
                    // The field is assigned before the byte conversion. If the scaled value goes
                    // above 255, the field keeps it even though Convert.ToByte then throws and
                    // nothing is written.
                    App.SharedConnectedDevice.SetupTableData.VTechTPS = Convert.ToInt32(Convert.ToDouble(vTecTPSNumericUpDown.Value) * 2.55);
                    ThreePartWriteCallback((byte)230, 95, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.VTechTPS));
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Stores the stepper value as a whole number in TachoOutputPulsesPerRPM and writes it as
        /// one byte. This handler checks only loadCompleted.
        /// </summary>
        private void auxiliaryPulsesNumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    // Convert.ToInt32 rounds the stepper value to the nearest whole number first,
                    // so the stored field and the written byte always hold the same integer.
                    App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM = Convert.ToInt32(auxiliaryPulsesNumericUpDown.Value);
                    ThreePartWriteCallback((byte)230, 45, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM));
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Stores the first auxiliary value and writes it as one byte with second argument 78. As
        /// with the pulses handler, a value above 255 is stored but Convert.ToByte throws before
        /// the write.
        /// </summary>
        private void auxiliary1NumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.AuxiliaryOne = Convert.ToInt32(auxiliary1NumericUpDown.Value);
                    ThreePartWriteCallback((byte)230, 78, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AuxiliaryOne));
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Stores the second auxiliary value and writes it as one byte with second argument 97. It
        /// differs from the first auxiliary handler only in the field it sets and this argument.
        /// </summary>
        private void auxiliary2NumericUpDown_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo = Convert.ToInt32(auxiliary2NumericUpDown.Value);
                    ThreePartWriteCallback((byte)230, 97, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo));
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

    }
}
