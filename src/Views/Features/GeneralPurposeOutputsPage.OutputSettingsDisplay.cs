/*
 * Configures and saves the settings for the general-purpose outputs GP1 to GP10. The output picker
 * chooses which entry of the shared SetupTableData is edited. The settings picker chooses a type
 * code from 0 to 12, which decides the unit, step and range shown on the min/max numeric controls.
 * A type change or a new minimum value is stored in the shared connected device's setup table and
 * sent out through ThreePartWriteCallback. Two page fields gate the handlers: loadCompleted must
 * be true, and blockChanging mutes the settings and minimum handlers while SetSelectedGPType runs.
 * Every method here catches its own exceptions and reports them through App Center Crashes.
 */
using System;
using Microsoft.AppCenter.Crashes;
using MyApp.Models;
using Xamarin.Forms;

namespace MyApp.Views.Features
{
    public partial class GeneralPurposeOutputsPage : ContentPage
    {
        /// <summary>
        /// Reshapes the shared min and max numeric controls for one output. A pinIndex of 0 or less
        /// leaves everything hidden and the type picker disabled. Otherwise value picks the unit
        /// format, Increment, Minimum and Maximum, and each case gives both controls the same
        /// settings. A value outside 0 to 12 shows the controls but keeps whatever range and format
        /// an earlier call set. Callers pass the output's PinIndex from the setup table and the
        /// type ID from the settings picker.
        /// </summary>
        private void SetOutputSettingsDisplay(int pinIndex, int value)
        {
            try
            {
                // These defaults are written first so that a zero pin index, or a type whose case
                // does not turn a control back on, ends with the controls hidden rather than
                // keeping the previous output's state.
                vTecTPSNumericUpDown.IsVisible = false;

                outputSelectedSettingsComboBox.IsEnabled = false;

                outputSettingsMinNumericUpDown.IsVisible = false;

                outputSettingsMaxNumericUpDown.IsVisible = false;

                // Only outputs with a pin index above zero get an editable type and visible limit
                // controls.
                if (pinIndex > 0)
                {
                    outputSettingsMinNumericUpDown.IsVisible = true;
                    outputSettingsMaxNumericUpDown.IsVisible = true;
                    outputSelectedSettingsComboBox.IsEnabled = true;
                    // The case numbers here must match the type IDs of the settings picker items.
                    // They must also match the byte conversions in
                    // outputSettingsMinNumericUpDown_ValueChanged, which turn the displayed units
                    // back into raw bytes.
                    switch (value)
                    {
                        // Type 0 keeps the type picker enabled but hides both limit controls,
                        // because it has no range to edit. The minimum handler writes a raw 0 for
                        // it.
                        case 0:
                            outputSettingsMinNumericUpDown.IsVisible = false;
                            outputSettingsMaxNumericUpDown.IsVisible = false;
                            break;
                        case 1:
                            // The binding path is "Value" with no explicit source, so it resolves
                            // against the label's BindingContext. The format adds the unit: 3500
                            // shows as "3500 RPM".
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0} RPM"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0} RPM"));

                            // A step of 100 over 0 to 15000 RPM fits the minimum handler's
                            // divide-by-100 byte encoding. For example, 15000 RPM is stored as
                            // 150.
                            outputSettingsMaxNumericUpDown.Increment = 100;
                            outputSettingsMinNumericUpDown.Increment = 100;
                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            outputSettingsMaxNumericUpDown.Maximum = 15000;
                            outputSettingsMinNumericUpDown.Maximum = 15000;

                            // The extra TPS control is shown only when this type is chosen on the
                            // output whose picker ID is 2. The cast assumes the output picker has
                            // a PickerControlItem selected; a null selection throws and is caught
                            // below.
                            var item = (PickerControlItem)outputSelectedComboBox.SelectedItem;
                            if (item.ID == 2)
                            {
                                vTecTPSNumericUpDown.IsVisible = true;
                            }

                            break;
                        // 0 to 7 Bar in 0.1 steps. The minimum handler multiplies by 10, so 3.5
                        // Bar is stored as 35 and 7 Bar as 70.
                        case 2:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F1} Bar"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F1} Bar"));

                            outputSettingsMaxNumericUpDown.Maximum = 7;
                            outputSettingsMinNumericUpDown.Maximum = 7;

                            outputSettingsMaxNumericUpDown.Increment = 0.1;
                            outputSettingsMinNumericUpDown.Increment = 0.1;

                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            break;
                        // 0 to 100 percent, scaled by 2.55 when saved. For example, 20% gives
                        // about 51 and 100% gives 255, the full byte range.
                        case 3:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}%"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}%"));

                            outputSettingsMaxNumericUpDown.Increment = 1;
                            outputSettingsMinNumericUpDown.Increment = 1;

                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            outputSettingsMaxNumericUpDown.Maximum = 100;
                            outputSettingsMinNumericUpDown.Maximum = 100;
                            break;
                        // -40 to 140 °C. The saved byte is the value plus 40, so -40 °C becomes 0
                        // and 140 °C becomes 180, which keeps negative temperatures inside a byte.
                        case 4:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}°C"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}°C"));

                            outputSettingsMaxNumericUpDown.Minimum = -40;
                            outputSettingsMinNumericUpDown.Minimum = -40;
                            outputSettingsMaxNumericUpDown.Maximum = 140;
                            outputSettingsMinNumericUpDown.Maximum = 140;
                            outputSettingsMaxNumericUpDown.Increment = 1;
                            outputSettingsMinNumericUpDown.Increment = 1;
                            break;
                        // Same range, step and +40 encoding as type 4, only under a different type
                        // code.
                        case 5:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}°C"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}°C"));

                            outputSettingsMaxNumericUpDown.Minimum = -40;
                            outputSettingsMinNumericUpDown.Minimum = -40;
                            outputSettingsMaxNumericUpDown.Maximum = 140;
                            outputSettingsMinNumericUpDown.Maximum = 140;
                            outputSettingsMaxNumericUpDown.Increment = 1;
                            outputSettingsMinNumericUpDown.Increment = 1;
                            break;
                        // Same percent range and 2.55 scaling as type 3.
                        case 6:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}%"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}%"));

                            outputSettingsMaxNumericUpDown.Increment = 1;
                            outputSettingsMinNumericUpDown.Increment = 1;

                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            outputSettingsMaxNumericUpDown.Maximum = 100;
                            outputSettingsMinNumericUpDown.Maximum = 100;
                            break;
                        // 0 to 24 V in 0.1 steps, saved times 10. For example, 12.6 V becomes 126
                        // and 24 V becomes 240.
                        case 7:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F1} Volts"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F1} Volts"));

                            outputSettingsMaxNumericUpDown.Increment = 0.1;
                            outputSettingsMinNumericUpDown.Increment = 0.1;

                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            outputSettingsMaxNumericUpDown.Maximum = 24;
                            outputSettingsMinNumericUpDown.Maximum = 24;
                            break;
                        // Two decimals over 0 to 1.1 Bar. The minimum handler multiplies by 231.81
                        // and rounds, so 1.1 Bar gives 254.991 and is stored as 255, and 0.5 Bar
                        // gives 115.905 and is stored as 116.
                        case 8:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F2} Bar"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F2} Bar"));

                            outputSettingsMaxNumericUpDown.Maximum = 1.1;
                            outputSettingsMinNumericUpDown.Maximum = 1.1;
                            outputSettingsMaxNumericUpDown.Increment = 0.01;
                            outputSettingsMinNumericUpDown.Increment = 0.01;
                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;

                            break;
                        // The range for this type is not fixed. It comes from the device's
                        // FuelSensorValue, which holds the value in tenths.
                        case 9:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F1} Bar"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F1} Bar"));

                            // The maximum is FuelSensorValue divided by 10. For example, a stored
                            // 50 gives a 5.0 Bar ceiling, and the minimum handler then scales by
                            // 255 / 5.0 = 51 per Bar.
                            outputSettingsMaxNumericUpDown.Maximum = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelSensorValue) / 10;
                            outputSettingsMinNumericUpDown.Maximum = Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelSensorValue) / 10;
                            outputSettingsMaxNumericUpDown.Increment = 0.1;
                            outputSettingsMinNumericUpDown.Increment = 0.1;

                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            break;
                        // Percent again with step 1, but the minimum handler saves this type's
                        // value unscaled. So 100% is stored as 100, not 255.
                        case 10:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}%"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}%"));

                            outputSettingsMaxNumericUpDown.Increment = 1;
                            outputSettingsMinNumericUpDown.Increment = 1;

                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            outputSettingsMaxNumericUpDown.Maximum = 100;
                            outputSettingsMinNumericUpDown.Maximum = 100;
                            break;
                        // Degrees from 0 to 254, saved unscaled. The ceiling of 254 stays inside
                        // the byte written by the minimum handler.
                        case 11:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}°"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F0}°"));

                            outputSettingsMaxNumericUpDown.Increment = 1;
                            outputSettingsMinNumericUpDown.Increment = 1;

                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            outputSettingsMaxNumericUpDown.Maximum = 254;
                            outputSettingsMinNumericUpDown.Maximum = 254;
                            break;
                        // 0 to 24 ms in 0.1 steps, saved times 10. For example, 2.5 ms becomes 25.
                        case 12:
                            outputSettingsMinLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F1} ms"));
                            outputSettingsMaxLabel.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:F1} ms"));

                            outputSettingsMaxNumericUpDown.Increment = 0.1;
                            outputSettingsMinNumericUpDown.Increment = 0.1;

                            outputSettingsMaxNumericUpDown.Minimum = 0;
                            outputSettingsMinNumericUpDown.Minimum = 0;
                            outputSettingsMaxNumericUpDown.Maximum = 24;
                            outputSettingsMinNumericUpDown.Maximum = 24;
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception while reconfiguring, such as a null picker selection, is reported
                // to App Center and swallowed. The controls can then be left partly configured.
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Handles a change of the output picker. After loading, it raises blockChanging around
        /// SetSelectedGPType. Any settings-picker or minimum-control changes that SetSelectedGPType
        /// causes then skip their writes, instead of treating the reloaded values as user edits.
        /// </summary>
        private void outputSelectedComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    blockChanging = true;
                    SetSelectedGPType();
                    blockChanging = false;
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Handles a new type choice for the output that is currently selected. It first reshapes
        /// the limit controls for that output's pin index, then sends the type byte out, stores it
        /// as TypeID, and hands the stored limits and new type to SetGPOutputValues. The output
        /// picker ID from 1 to 10 selects both the GP entry and the write code, and IDs outside
        /// that range do nothing.
        /// </summary>
        private void outputSelectedSettingsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Both guards must pass. Events raised during the initial load, or while
                // SetSelectedGPType is loading an output, must not write anything to the device.
                if (loadCompleted)
                {
                    if (!blockChanging)
                    {
                        // Both casts assume each picker has a PickerControlItem selected. A null
                        // selection throws here and is caught below, so nothing is written.
                        var item = (PickerControlItem)outputSelectedSettingsComboBox.SelectedItem;
                        var item2 = (PickerControlItem)outputSelectedComboBox.SelectedItem;

                        // Convert.ToInt16 throws OverflowException for IDs outside the Int16
                        // range. The exception is caught below and nothing is written.
                        var selectedID = Convert.ToInt16(item.ID);
                        // The display is reshaped before the write, so the min/max controls
                        // already show the new type's range and unit when the stored limits are
                        // applied afterwards.
                        switch (item2.ID)
                        {
                            case 1:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP1.PinIndex, selectedID);
                                break;
                            case 2:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP2.PinIndex, selectedID);
                                break;
                            case 3:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP3.PinIndex, selectedID);
                                break;
                            case 4:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP4.PinIndex, selectedID);
                                break;
                            case 5:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP5.PinIndex, selectedID);
                                break;
                            case 6:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP6.PinIndex, selectedID);
                                break;
                            case 7:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP7.PinIndex, selectedID);
                                break;
                            case 8:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP8.PinIndex, selectedID);
                                break;
                            case 9:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP9.PinIndex, selectedID);
                                break;
                            case 10:
                                SetOutputSettingsDisplay(App.SharedConnectedDevice.SetupTableData.GP10.PinIndex, selectedID);
                                break;
                        }

                        // The write code for each output is four above the previous one: 0x47 for
                        // GP1, 0x4B for GP2, up to 0x6B for GP10. The first argument is the same
                        // for all ten outputs.
                        switch (item2.ID)
                        {
                            case 1:
                                // Convert.ToByte throws for a negative type ID. That exception
                                // reaches the catch before TypeID or the limits are touched.
                                ThreePartWriteCallback(232 + 4, 0x47, Convert.ToByte(selectedID));
                                // The setup table is updated after the write call, and the new
                                // TypeID is what SetGPOutputValues receives as its third argument.
                                App.SharedConnectedDevice.SetupTableData.GP1.TypeID = selectedID;
                                // The stored low and high limits are raw bytes in the encoding of
                                // the previous type. Only SetGPOutputValues, given the new type,
                                // decides how they are shown.
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP1.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP1.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP1.TypeID);
                                break;
                            case 2:
                                ThreePartWriteCallback(232 + 4, 0x4B, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP2.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP2.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP2.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP2.TypeID);
                                break;
                            case 3:
                                ThreePartWriteCallback(232 + 4, 0x4F, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP3.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP3.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP3.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP3.TypeID);
                                break;
                            case 4:
                                ThreePartWriteCallback(232 + 4, 0x53, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP4.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP4.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP4.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP4.TypeID);
                                break;
                            case 5:
                                ThreePartWriteCallback(232 + 4, 0x57, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP5.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP5.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP5.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP5.TypeID);
                                break;
                            case 6:
                                ThreePartWriteCallback(232 + 4, 0x5B, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP6.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP6.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP6.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP6.TypeID);
                                break;
                            case 7:
                                ThreePartWriteCallback(232 + 4, 0x5F, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP7.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP7.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP7.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP7.TypeID);
                                break;
                            case 8:
                                ThreePartWriteCallback(232 + 4, 0x63, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP8.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP8.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP8.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP8.TypeID);
                                break;
                            case 9:
                                ThreePartWriteCallback(232 + 4, 0x67, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP9.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP9.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP9.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP9.TypeID);
                                break;
                            case 10:
                                ThreePartWriteCallback(232 + 4, 0x6B, Convert.ToByte(selectedID));
                                App.SharedConnectedDevice.SetupTableData.GP10.TypeID = selectedID;
                                SetGPOutputValues(App.SharedConnectedDevice.SetupTableData.GP10.LowLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP10.HighLimit,
                                                    App.SharedConnectedDevice.SetupTableData.GP10.TypeID);
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Converts the minimum control's displayed value into the raw byte for the selected type,
        /// then stores it and sends it for the selected output, but only when it differs from the
        /// stored LowLimit. It runs only after loading and outside blockChanging, so values set by
        /// code during an output reload are not echoed back to the device.
        /// </summary>
        void outputSettingsMinNumericUpDown_ValueChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            try
            {
                if (loadCompleted)
                {
                    if (!blockChanging)
                    {
                        // If the settings picker ID matches no case, the value stays 0 and 0 is
                        // what gets compared and possibly written.
                        byte value = 0;

                        // This uses the type shown in the settings picker, not the output's stored
                        // TypeID. The two agree once the settings handler has run.
                        switch (((PickerControlItem)outputSelectedSettingsComboBox.SelectedItem).ID)
                        {
                            case 0:
                                value = Convert.ToByte(0);
                                break;
                            case 1:
                                // Convert.ToByte rounds a double to the nearest integer, with ties
                                // going to even. It throws OverflowException for results outside 0
                                // to 255, so an out-of-range value skips both the store and the
                                // write.
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value / 100);
                                break;
                            case 2:
                                // For example, 3.5 Bar gives 35. The same times-10 scaling is used
                                // for types 7 and 12.
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value * 10);
                                break;
                            case 3:
                                // 20% gives about 51, which rounds to 51. 100% gives 255, the top
                                // of the byte.
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value * 2.55);
                                break;
                            case 4:
                                // The offset keeps the result non-negative. For example, 20 °C is
                                // stored as 60.
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value + 40);
                                break;
                            case 5:
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value + 40);
                                break;
                            case 6:
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value * 2.55);
                                break;
                            case 7:
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value * 10);
                                break;
                            case 8:
                                // Math.Round runs before Convert.ToByte. For example, 0.25 Bar
                                // gives 57.9525, which rounds to 58.
                                value = Convert.ToByte(Math.Round(Convert.ToDouble(outputSettingsMinNumericUpDown.Value) * 231.81));
                                break;
                            case 9:
                                // The scale per Bar is 255 divided by the fuel-sensor ceiling, so
                                // the ceiling maps to 255. With FuelSensorValue 50, the ceiling is
                                // 5.0 Bar and 2.0 Bar becomes 102.
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value * Convert.ToDouble(Convert.ToDouble(255) /
                                                (Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelSensorValue) / Convert.ToDouble(10))));
                                break;
                            case 10:
                                // Types 10 and 11 store the displayed number as it is. Their
                                // ranges of 0 to 100 and 0 to 254 already fit in a byte.
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value);
                                break;
                            case 11:
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value);
                                break;
                            case 12:
                                value = Convert.ToByte(outputSettingsMinNumericUpDown.Value * 10);
                                break;
                        }

                        // The low-limit code for each output is one above that output's type code:
                        // 0x48 for GP1, 0x4C for GP2, up to 0x6C for GP10. Output IDs outside 1 to
                        // 10 store and send nothing.
                        switch (((PickerControlItem)outputSelectedComboBox.SelectedItem).ID)
                        {
                            case 1:
                                // Comparing with the stored limit suppresses the write when the
                                // control is set again to the value it already holds, for example
                                // when the control is re-initialised or a step lands on the same
                                // encoded byte.
                                if (App.SharedConnectedDevice.SetupTableData.GP1.LowLimit != Convert.ToInt32(value))
                                {
                                    // The shared setup table is updated before the write, so other
                                    // code that reads GP1.LowLimit sees the new raw byte right
                                    // away.
                                    App.SharedConnectedDevice.SetupTableData.GP1.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x48, Convert.ToByte(value));
                                }
                                break;
                            case 2:
                                if (App.SharedConnectedDevice.SetupTableData.GP2.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP2.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x4C, Convert.ToByte(value));
                                }
                                break;
                            case 3:
                                if (App.SharedConnectedDevice.SetupTableData.GP3.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP3.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x50, Convert.ToByte(value));
                                }
                                break;
                            case 4:
                                if (App.SharedConnectedDevice.SetupTableData.GP4.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP4.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x54, Convert.ToByte(value));
                                }
                                break;
                            case 5:
                                if (App.SharedConnectedDevice.SetupTableData.GP5.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP5.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x58, Convert.ToByte(value));
                                }
                                break;
                            case 6:
                                if (App.SharedConnectedDevice.SetupTableData.GP6.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP6.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x5C, Convert.ToByte(value));
                                }
                                break;
                            case 7:
                                if (App.SharedConnectedDevice.SetupTableData.GP7.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP7.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x60, Convert.ToByte(value));
                                }
                                break;
                            case 8:
                                if (App.SharedConnectedDevice.SetupTableData.GP8.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP8.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x64, Convert.ToByte(value));
                                }
                                break;
                            case 9:
                                if (App.SharedConnectedDevice.SetupTableData.GP9.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP9.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x68, Convert.ToByte(value));
                                }
                                break;
                            case 10:
                                if (App.SharedConnectedDevice.SetupTableData.GP10.LowLimit != Convert.ToInt32(value))
                                {
                                    App.SharedConnectedDevice.SetupTableData.GP10.LowLimit = Convert.ToInt32(value);
                                    ThreePartWriteCallback(232 + 4, 0x6C, Convert.ToByte(value));
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A conversion overflow or a null picker selection ends up here. Nothing is stored
                // or written, and the control keeps the value the user entered.
                Crashes.TrackError(exc);
            }
        }
    }
}
