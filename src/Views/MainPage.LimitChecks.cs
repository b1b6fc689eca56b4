/*
 * Forces the connected device's setup values back inside the min/max pairs from its limit table,
 * sends each corrected value to the device, and then tells the user what changed.
 * PerformCheckLimits reads App.SharedConnectedDevice.LimitTableData for the bounds and
 * SetupTableData for the current values. For each setting whose limit pair is active, it raises a
 * value below the minimum or lowers a value above the maximum, adds a line to a local list, and
 * immediately calls threePartWriteDeviceCallback with a first argument of 230. The checks run in a
 * fixed order, so a later check that reads an earlier setting, such as the high load limit reading
 * the fuel pressure mode, sees the clamped value. When all checks are done, the list becomes a
 * numbered alert on the main thread, but only if the relevant Bluetooth or Wi-Fi socket exists.
 * Any exception stops the remaining checks, goes to App Center, and shows an error alert instead.
 */
using MyApp.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Concurrent;
using Debug = System.Diagnostics.Debug;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace MyApp.Views
{
    public partial class MainPage : ContentPage
    {
        
        /// <summary>
        /// Clamps settings one block at a time, and most blocks follow the same shape. A guard
        /// decides whether the limit pair is active. The value is tested against the minimum first
        /// and against the maximum only in an else branch. The field is overwritten, a message is
        /// added, and the new value is written to the device. A value already inside the range is
        /// left alone, produces no write and adds no message, so running the method twice in a row
        /// writes nothing the second time unless a setting is still outside its bounds.
        /// </summary>
        public void PerformCheckLimits()
        {
            // The alert text is declared outside the try and assigned only in the branch that
            // shows the alert. The lambda queued to the main thread is its only reader, and by
            // then the text is fully built.
            string limitsMessage;
            // A single try covers every check, so one exception skips all checks after it. Writes
            // sent by earlier blocks are not undone, and their corrected setup values stay in
            // SetupTableData.
            try
            {
                // Holds one label per correction, in the order the checks run. That order becomes
                // the numbering of the lines in the final alert. The list stays empty when nothing
                // needed clamping, and then no alert appears.
                List<String> limitsList = new List<String>();
                // Guard: the condition is false only when both min and max are 255, so a 255/255
                // pair switches the check off with no write and no message. A pair such as 0/3
                // allows the range 0 to 3. An equal pair other than 255, such as 2/2, pins the
                // setting to that one value.
                if (App.SharedConnectedDevice.LimitTableData.MapSensorModeMin != App.SharedConnectedDevice.LimitTableData.MapSensorModeMax || ((App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == App.SharedConnectedDevice.LimitTableData.MapSensorModeMax) && App.SharedConnectedDevice.LimitTableData.MapSensorModeMin != 255))
                {
                    // The lower bound is tested first and the upper bound only in the else branch.
                    // With an inverted pair such as min 5 and max 3, a value of 4 is raised to 5,
                    // while a value of 6 is not below 5, so it is lowered to 3.
                    if (App.SharedConnectedDevice.SetupTableData.MapSensorMode < App.SharedConnectedDevice.LimitTableData.MapSensorModeMin)
                    {
                        // The bound is narrowed to short for the setup field. The field is
                        // assigned before the write, so the byte sent below is read back from the
                        // corrected field and not from the old value.
                        App.SharedConnectedDevice.SetupTableData.MapSensorMode = (short)App.SharedConnectedDevice.LimitTableData.MapSensorModeMin;
                        limitsList.Add("MAP sensor minimum");
                        // Sends the corrected value at once, inside the check. The first argument
                        // is 230 for every write in this method. The second argument, 9 here,
                        // identifies this setting and is the same in both the minimum and maximum
                        // branches. The value goes out as a single byte.
                        threePartWriteDeviceCallback(230, 9, (byte)App.SharedConnectedDevice.SetupTableData.MapSensorMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MapSensorMode > App.SharedConnectedDevice.LimitTableData.MapSensorModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.MapSensorMode = (short)App.SharedConnectedDevice.LimitTableData.MapSensorModeMax;
                        limitsList.Add("MAP sensor maximum");
                        // Same target and index as the minimum branch, so for this setting only
                        // the value written differs.
                        threePartWriteDeviceCallback(230, 9, (byte)App.SharedConnectedDevice.SetupTableData.MapSensorMode);
                    }
                }

                // The onboard MAP sensor setting is a bool, while its limits are numeric. The
                // guard still uses the 255/255 rule to switch the check off.
                if (App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin != App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax || ((App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin == App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax) && App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin != 255))
                {
                    // Convert.ToInt32 turns the bool into 0 or 1 so it can be compared with the
                    // numeric bounds. For example, with limits 1/1, a false setting counts as 0,
                    // which is below 1, so the setting is forced to true.
                    if (Convert.ToInt32(App.SharedConnectedDevice.SetupTableData.OnboardMapSensor) < App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin)
                    {
                        // Convert.ToBoolean maps any nonzero bound to true and zero to false. A
                        // minimum of 1 therefore stores true.
                        App.SharedConnectedDevice.SetupTableData.OnboardMapSensor = Convert.ToBoolean(App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMin);
                        limitsList.Add("Onboard map sensor minimum");
                        // Convert.ToByte sends the bool as 1 for true or 0 for false, using index
                        // 138.
                        threePartWriteDeviceCallback(230, 138, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.OnboardMapSensor));
                    }
                    else if (Convert.ToInt32(App.SharedConnectedDevice.SetupTableData.OnboardMapSensor) > App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax)
                    {
                        // With limits 0/0, a true setting counts as 1, which is above 0, so it is
                        // forced to false and a 0 is written.
                        App.SharedConnectedDevice.SetupTableData.OnboardMapSensor = Convert.ToBoolean(App.SharedConnectedDevice.LimitTableData.OnboardMapSensorMax);
                        limitsList.Add("Onboard map sensor maximum");
                        threePartWriteDeviceCallback(230, 138, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.OnboardMapSensor));
                    }
                }

                // Map sync tooth check, with no scaling: the stored value is compared directly
                // with the bounds and written with index 100.
                if (App.SharedConnectedDevice.LimitTableData.MapSyncToothMin != App.SharedConnectedDevice.LimitTableData.MapSyncToothMax || ((App.SharedConnectedDevice.LimitTableData.MapSyncToothMin == App.SharedConnectedDevice.LimitTableData.MapSyncToothMax) && App.SharedConnectedDevice.LimitTableData.MapSyncToothMin != 255))
                {
                    // Example: with limits 1/60 and a stored value of 0, the value becomes 1 and a
                    // single write of 1 is sent.
                    if (App.SharedConnectedDevice.SetupTableData.MapSyncTooth < App.SharedConnectedDevice.LimitTableData.MapSyncToothMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.MapSyncTooth = (short)App.SharedConnectedDevice.LimitTableData.MapSyncToothMin;
                        limitsList.Add("Map sync tooth teeth minimum");
                        threePartWriteDeviceCallback(230, 100, (byte)App.SharedConnectedDevice.SetupTableData.MapSyncTooth);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MapSyncTooth > App.SharedConnectedDevice.LimitTableData.MapSyncToothMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.MapSyncTooth = (short)App.SharedConnectedDevice.LimitTableData.MapSyncToothMax;
                        limitsList.Add("Map sync tooth maximum");
                        threePartWriteDeviceCallback(230, 100, (byte)App.SharedConnectedDevice.SetupTableData.MapSyncTooth);
                    }
                }

                // Map sensor type check: unscaled, compared directly with the bounds, index 61.
                if (App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin != App.SharedConnectedDevice.LimitTableData.MapSensorTypeMax || ((App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin == App.SharedConnectedDevice.LimitTableData.MapSensorTypeMax) && App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.MapSensorType < App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin)
                    {
                        // Only the setup field changes here. LimitTableData is never modified
                        // anywhere in this method.
                        App.SharedConnectedDevice.SetupTableData.MapSensorType = (short)App.SharedConnectedDevice.LimitTableData.MapSensorTypeMin;
                        limitsList.Add("Map sensor type minimum");
                        threePartWriteDeviceCallback(230, 61, (byte)App.SharedConnectedDevice.SetupTableData.MapSensorType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MapSensorType > App.SharedConnectedDevice.LimitTableData.MapSensorTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.MapSensorType = (short)App.SharedConnectedDevice.LimitTableData.MapSensorTypeMax;
                        limitsList.Add("Map sensor type maximum");
                        threePartWriteDeviceCallback(230, 61, (byte)App.SharedConnectedDevice.SetupTableData.MapSensorType);
                    }
                }

                // Map scale is stored at ten times the scale of its limits. Both bounds are
                // multiplied by 10 before comparing, while the 255/255 guard still looks at the
                // unscaled limit values.
                if (App.SharedConnectedDevice.LimitTableData.MapScaleMin != App.SharedConnectedDevice.LimitTableData.MapScaleMax || ((App.SharedConnectedDevice.LimitTableData.MapScaleMin == App.SharedConnectedDevice.LimitTableData.MapScaleMax) && App.SharedConnectedDevice.LimitTableData.MapScaleMin != 255))
                {
                    // Example: with limits 1/3, the allowed stored range is 10 to 30. A stored 5
                    // becomes 10, a stored 40 becomes 30, and a stored 25 is left alone.
                    if (App.SharedConnectedDevice.SetupTableData.MapScale < App.SharedConnectedDevice.LimitTableData.MapScaleMin * 10)
                    {
                        // Convert.ToInt32 turns the scaled bound into the integer that is stored
                        // and then sent as a byte with index 83.
                        App.SharedConnectedDevice.SetupTableData.MapScale = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.MapScaleMin * 10);
                        limitsList.Add("Map scale minimum");
                        threePartWriteDeviceCallback(230, 83, (byte)App.SharedConnectedDevice.SetupTableData.MapScale);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MapScale > App.SharedConnectedDevice.LimitTableData.MapScaleMax * 10)
                    {
                        App.SharedConnectedDevice.SetupTableData.MapScale = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.MapScaleMax * 10);
                        limitsList.Add("Map scale maximum");
                        threePartWriteDeviceCallback(230, 83, (byte)App.SharedConnectedDevice.SetupTableData.MapScale);
                    }
                }

                // TPS sensor mode check: unscaled, index 5.
                if (App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin != App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax || ((App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax) && App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.TPSSensorMode < App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin)
                    {
                        // Example: with limits 0/2 and a stored value of 4, the lower test fails,
                        // the else branch lowers the value to 2, and one write of 2 is sent.
                        App.SharedConnectedDevice.SetupTableData.TPSSensorMode = (short)App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin;
                        limitsList.Add("TPS sensor minimum");
                        threePartWriteDeviceCallback(230, 5, (byte)App.SharedConnectedDevice.SetupTableData.TPSSensorMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.TPSSensorMode > App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.TPSSensorMode = (short)App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax;
                        limitsList.Add("TPS sensor maximum");
                        threePartWriteDeviceCallback(230, 5, (byte)App.SharedConnectedDevice.SetupTableData.TPSSensorMode);
                    }
                }

                // Altitude selection check: unscaled, index 101. The label added to the alert says
                // "Altitude sensor".
                if (App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin != App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMax || ((App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMax) && App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType < App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType = (short)App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin;
                        limitsList.Add("Altitude sensor minimum");
                        threePartWriteDeviceCallback(230, 101, (byte)App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType > App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType = (short)App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMax;
                        limitsList.Add("Altitude sensor maximum");
                        threePartWriteDeviceCallback(230, 101, (byte)App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType);
                    }
                }

                // Altitude sensor calibration check: unscaled, index 108.
                if (App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin != App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax || ((App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin == App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax) && App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration < App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration = (short)App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMin;
                        limitsList.Add("Altitude sensor calibration minimum");
                        threePartWriteDeviceCallback(230, 108, (byte)App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration > App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration = (short)App.SharedConnectedDevice.LimitTableData.AltitudeSensorCalibrationMax;
                        limitsList.Add("Altitude sensor calibration maximum");
                        threePartWriteDeviceCallback(230, 108, (byte)App.SharedConnectedDevice.SetupTableData.AltitudeSensorCalibration);
                    }
                }

                // Ignition timing adjustment check: unscaled, index 94.
                if (App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin != App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMax || ((App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin == App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMax) && App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin != 255))
                {
                    // The comparison uses the raw stored value with no offset applied, unlike the
                    // launch and anti-lag timing checks further down.
                    if (App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment < App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment = (short)App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMin;
                        limitsList.Add("Ign time adj/1000m minimum");
                        threePartWriteDeviceCallback(230, 94, (byte)App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment > App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment = (short)App.SharedConnectedDevice.LimitTableData.IgnitionTimingAdjustmentMax;
                        limitsList.Add("Ign time adj/1000m maximum");
                        threePartWriteDeviceCallback(230, 94, (byte)App.SharedConnectedDevice.SetupTableData.IgnitionTimingAdjustment);
                    }
                }

                // Water temperature sensor mode check: unscaled, index 6.
                if (App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin != App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax || ((App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax) && App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode < App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode = (short)App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin;
                        limitsList.Add("Water sensor minimum");
                        threePartWriteDeviceCallback(230, 6, (byte)App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode > App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode = (short)App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax;
                        limitsList.Add("Water sensor maximum");
                        threePartWriteDeviceCallback(230, 6, (byte)App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode);
                    }
                }

                // Air temperature sensor mode check: unscaled, index 7.
                if (App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin != App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax || ((App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax) && App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AirTempSensorMode < App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AirTempSensorMode = (short)App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin;
                        limitsList.Add("Air sensor minimum");
                        threePartWriteDeviceCallback(230, 7, (byte)App.SharedConnectedDevice.SetupTableData.AirTempSensorMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AirTempSensorMode > App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AirTempSensorMode = (short)App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax;
                        limitsList.Add("Air sensor maximum");
                        threePartWriteDeviceCallback(230, 7, (byte)App.SharedConnectedDevice.SetupTableData.AirTempSensorMode);
                    }
                }

                // Battery sensor mode check: unscaled, index 22.
                if (App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin != App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax || ((App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax) && App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.BatterySensorMode < App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.BatterySensorMode = (short)App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin;
                        limitsList.Add("Battery sensor minimum");
                        threePartWriteDeviceCallback(230, 22, (byte)App.SharedConnectedDevice.SetupTableData.BatterySensorMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.BatterySensorMode > App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.BatterySensorMode = (short)App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax;
                        limitsList.Add("Battery sensor maximum");
                        threePartWriteDeviceCallback(230, 22, (byte)App.SharedConnectedDevice.SetupTableData.BatterySensorMode);
                    }
                }

                // Lambda sensor mode check: unscaled, index 8.
                if (App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin != App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax || ((App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax) && App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LambdaSensorMode < App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaSensorMode = (short)App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin;
                        limitsList.Add("Lambda sensor minimum");
                        threePartWriteDeviceCallback(230, 8, (byte)App.SharedConnectedDevice.SetupTableData.LambdaSensorMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LambdaSensorMode > App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaSensorMode = (short)App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax;
                        limitsList.Add("Lambda sensor maximum");
                        threePartWriteDeviceCallback(230, 8, (byte)App.SharedConnectedDevice.SetupTableData.LambdaSensorMode);
                    }
                }

                // Lambda sensor band type check: unscaled, index 117. The alert label calls it the
                // lambda sensor type.
                if (App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin != App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMax || ((App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin == App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMax) && App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType < App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType = (short)App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMin;
                        limitsList.Add("Lambda sensor type minimum");
                        threePartWriteDeviceCallback(230, 117, (byte)App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType > App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType = (short)App.SharedConnectedDevice.LimitTableData.LambdaSensorBandTypeMax;
                        limitsList.Add("Lambda sensor type maximum");
                        threePartWriteDeviceCallback(230, 117, (byte)App.SharedConnectedDevice.SetupTableData.LambdaSensorBandType);
                    }
                }

				// The tuning POT selection is not clamped to its actual limit values. It uses
				// bounds derived from them: the lower bound is 0 or 1, and the upper bound is 3 or
				// 0.
				int minPotLimit = 0;
				int maxPotLimit = 3;
				// Any positive minimum gives a lower bound of 1, however large that minimum is. A
				// minimum of 0 keeps the lower bound at 0.
				if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin > 0)
				{
					minPotLimit = 1;
				}
				// A maximum below 1 drops the upper bound to 0. Any maximum of 1 or more keeps it
				// at 3. Example: limits 2/5 give derived bounds 1/3.
				if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax < 1)
				{
					maxPotLimit = 0;
				}
				// Unlike the other guards, this one checks the maximum against 255. Because that
				// part also requires min to equal max, the result is the same: only 255/255 skips
				// the check.
				if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin != App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax || ((App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax) && App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax != 255))
                {
                    // Example with limits 2/5, which give derived bounds 1/3: a stored 0 becomes
                    // 1, a stored 4 becomes 3, and a stored 2 is kept even though it is below the
                    // limit minimum of 2 from the table.
                    if (App.SharedConnectedDevice.SetupTableData.POTSelectionType < minPotLimit)
                    {
                        // Convert.ToInt16 stores the derived bound, either 0, 1 or 3, in the short
                        // field.
                        App.SharedConnectedDevice.SetupTableData.POTSelectionType = Convert.ToInt16(minPotLimit);
                        limitsList.Add("Tuning POT minimum");
                        // Convert.ToByte sends the POT selection with index 14.
                        threePartWriteDeviceCallback(230, 14, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.POTSelectionType));
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.POTSelectionType > maxPotLimit)
                    {
                        App.SharedConnectedDevice.SetupTableData.POTSelectionType = Convert.ToInt16(maxPotLimit);
                        limitsList.Add("Tuning POT maximum");
                        threePartWriteDeviceCallback(230, 14, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.POTSelectionType));
                    }
                }

                // POT value check: unscaled, index 98. It uses the real table bounds, unlike the
                // derived bounds used for POT selection above.
                if (App.SharedConnectedDevice.LimitTableData.POTValueMin != App.SharedConnectedDevice.LimitTableData.POTValueMax || ((App.SharedConnectedDevice.LimitTableData.POTValueMin == App.SharedConnectedDevice.LimitTableData.POTValueMax) && App.SharedConnectedDevice.LimitTableData.POTValueMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.POTValue < App.SharedConnectedDevice.LimitTableData.POTValueMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.POTValue = (short)App.SharedConnectedDevice.LimitTableData.POTValueMin;
                        limitsList.Add("POT value minimum");
                        threePartWriteDeviceCallback(230, 98, (byte)App.SharedConnectedDevice.SetupTableData.POTValue);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.POTValue > App.SharedConnectedDevice.LimitTableData.POTValueMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.POTValue = (short)App.SharedConnectedDevice.LimitTableData.POTValueMax;
                        limitsList.Add("POT value maximum");
                        threePartWriteDeviceCallback(230, 98, (byte)App.SharedConnectedDevice.SetupTableData.POTValue);
                    }
                }

                // Fuel pressure mode check, index 88. It runs well before the lambda high load
                // check, which only clamps when this mode equals 3, so that later check sees the
                // value after this clamp.
                if (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin != App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax || ((App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax) && App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin != 255))
                {
                    // Example: with limits 0/3 and a stored value of 5, the mode becomes 3. That
                    // in turn enables the high load limit check further down.
                    if (App.SharedConnectedDevice.SetupTableData.FuelPressureMode < App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelPressureMode = (short)App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin;
                        limitsList.Add("Fuel pressure sensor minimum");
                        threePartWriteDeviceCallback(230, 88, (byte)App.SharedConnectedDevice.SetupTableData.FuelPressureMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelPressureMode > App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelPressureMode = (short)App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax;
                        limitsList.Add("Fuel pressure sensor maximum");
                        threePartWriteDeviceCallback(230, 88, (byte)App.SharedConnectedDevice.SetupTableData.FuelPressureMode);
                    }
                }

                // Crank TDC sensor mode check: unscaled, index 20.
                if (App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin != App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMax || ((App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin == App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMax) && App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode < App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode = (short)App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin;
                        limitsList.Add("Crant TDC minimum");
                        threePartWriteDeviceCallback(230, 20, (byte)App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode > App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode = (short)App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMax;
                        limitsList.Add("Crant TDC maximum");
                        threePartWriteDeviceCallback(230, 20, (byte)App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode);
                    }
                }

                // Cam home sensor mode check: unscaled, index 21.
                if (App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin != App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMax || ((App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin == App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMax) && App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode < App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode = (short)App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin;
                        limitsList.Add("Cam home minimum");
                        threePartWriteDeviceCallback(230, 21, (byte)App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode > App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode = (short)App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMax;
                        limitsList.Add("Cam home maximum");
                        threePartWriteDeviceCallback(230, 21, (byte)App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode);
                    }
                }

                // Synchronizing tooth check: unscaled, index 160. Its alert label refers to the
                // cam home sync tooth.
                if (App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin != App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax || ((App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin == App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax) && App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.SynchronizingTooth < App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.SynchronizingTooth = (short)App.SharedConnectedDevice.LimitTableData.SynchronizingToothMin;
                        limitsList.Add("Cam home sync tooth minimum");
                        threePartWriteDeviceCallback(230, 160, (byte)App.SharedConnectedDevice.SetupTableData.SynchronizingTooth);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.SynchronizingTooth > App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.SynchronizingTooth = (short)App.SharedConnectedDevice.LimitTableData.SynchronizingToothMax;
                        limitsList.Add("Cam home sync tooth maximum");
                        threePartWriteDeviceCallback(230, 160, (byte)App.SharedConnectedDevice.SetupTableData.SynchronizingTooth);
                    }
                }

                // Cam 1 level input mode check: unscaled, index 115.
                if (App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin != App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMax || ((App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin == App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMax) && App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode < App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode = (short)App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin;
                        limitsList.Add("Cam 1 minimum");
                        threePartWriteDeviceCallback(230, 115, (byte)App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode > App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode = (short)App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMax;
                        limitsList.Add("Cam 1 maximum");
                        threePartWriteDeviceCallback(230, 115, (byte)App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode);
                    }
                }

                // Cam 2 level input mode check: unscaled, index 116.
                if (App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin != App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMax || ((App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin == App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMax) && App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode < App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode = (short)App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin;
                        limitsList.Add("Cam 2 minimum");
                        threePartWriteDeviceCallback(230, 116, (byte)App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode > App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode = (short)App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMax;
                        limitsList.Add("Cam 2 maximum");
                        threePartWriteDeviceCallback(230, 116, (byte)App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode);
                    }
                }

                // Engine type check: unscaled, index 51.
                if (App.SharedConnectedDevice.LimitTableData.EngineTypeMin != App.SharedConnectedDevice.LimitTableData.EngineTypeMax || ((App.SharedConnectedDevice.LimitTableData.EngineTypeMin == App.SharedConnectedDevice.LimitTableData.EngineTypeMax) && App.SharedConnectedDevice.LimitTableData.EngineTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.EngineType < App.SharedConnectedDevice.LimitTableData.EngineTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.EngineType = (short)App.SharedConnectedDevice.LimitTableData.EngineTypeMin;
                        limitsList.Add("Engine type minimum");
                        threePartWriteDeviceCallback(230, 51, (byte)App.SharedConnectedDevice.SetupTableData.EngineType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.EngineType > App.SharedConnectedDevice.LimitTableData.EngineTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.EngineType = (short)App.SharedConnectedDevice.LimitTableData.EngineTypeMax;
                        limitsList.Add("Engine type maximum");
                        threePartWriteDeviceCallback(230, 51, (byte)App.SharedConnectedDevice.SetupTableData.EngineType);
                    }
                }

                // Cylinders type check: unscaled, index 80.
                if (App.SharedConnectedDevice.LimitTableData.CylindersTypeMin != App.SharedConnectedDevice.LimitTableData.CylindersTypeMax || ((App.SharedConnectedDevice.LimitTableData.CylindersTypeMin == App.SharedConnectedDevice.LimitTableData.CylindersTypeMax) && App.SharedConnectedDevice.LimitTableData.CylindersTypeMin != 255))
                {
                    // Example: with limits 1/8 and a stored value of 12, the lower test fails and
                    // the else branch lowers the value to 8.
                    if (App.SharedConnectedDevice.SetupTableData.CylindersType < App.SharedConnectedDevice.LimitTableData.CylindersTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.CylindersType = (short)App.SharedConnectedDevice.LimitTableData.CylindersTypeMin;
                        limitsList.Add("Cylinders minimum");
                        threePartWriteDeviceCallback(230, 80, (byte)App.SharedConnectedDevice.SetupTableData.CylindersType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.CylindersType > App.SharedConnectedDevice.LimitTableData.CylindersTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.CylindersType = (short)App.SharedConnectedDevice.LimitTableData.CylindersTypeMax;
                        limitsList.Add("Cylinders maximum");
                        threePartWriteDeviceCallback(230, 80, (byte)App.SharedConnectedDevice.SetupTableData.CylindersType);
                    }
                }

                // The two stroke engine setting is a bool, handled the same way as the onboard MAP
                // sensor: compared as 0 or 1 and written as a byte with index 49.
                if (App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMin != App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMax || ((App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMin == App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMax) && App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMin != 255))
                {
                    // Example: with limits 0/0, a true setting counts as 1, which is above 0, so
                    // it is forced to false and 0 is written.
                    if (Convert.ToInt32(App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine) < App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine = Convert.ToBoolean(App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMin);
                        limitsList.Add("Two stroke minimum");
                        threePartWriteDeviceCallback(230, 49, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine));
                    }
                    else if (Convert.ToInt32(App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine) > App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine = Convert.ToBoolean(App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMax);
                        limitsList.Add("Two stroke maximum");
                        threePartWriteDeviceCallback(230, 49, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine));
                    }
                }

                // RPM range is stored in hundreds of RPM, so both bounds are divided by 100 before
                // comparing.
                if (App.SharedConnectedDevice.LimitTableData.RPMRangeMin != App.SharedConnectedDevice.LimitTableData.RPMRangeMax || ((App.SharedConnectedDevice.LimitTableData.RPMRangeMin == App.SharedConnectedDevice.LimitTableData.RPMRangeMax) && App.SharedConnectedDevice.LimitTableData.RPMRangeMin != 255))
                {
                    // Example: with limits 1000/9000, the allowed stored range is 10 to 90. A
                    // stored 5 becomes 10, and a stored 95 becomes 90.
                    if (App.SharedConnectedDevice.SetupTableData.RPMRange < App.SharedConnectedDevice.LimitTableData.RPMRangeMin / 100)
                    {
                        App.SharedConnectedDevice.SetupTableData.RPMRange = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.RPMRangeMin / 100);
                        limitsList.Add("RPM range minimum");
                        // The value written with index 81 is in hundreds of RPM, not in RPM.
                        threePartWriteDeviceCallback(230, 81, (byte)App.SharedConnectedDevice.SetupTableData.RPMRange);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.RPMRange > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.RPMRangeMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.RPMRange = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.RPMRangeMax / 100);
                        limitsList.Add("RPM range maximum");
                        threePartWriteDeviceCallback(230, 81, (byte)App.SharedConnectedDevice.SetupTableData.RPMRange);
                    }
                }

                // Dual map selection type check: unscaled, index 13.
                if (App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin != App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMax || ((App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMax) && App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.DualMapSelectionType < App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.DualMapSelectionType = (short)App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMin;
                        limitsList.Add("Dual map selection minimum");
                        threePartWriteDeviceCallback(230, 13, (byte)App.SharedConnectedDevice.SetupTableData.DualMapSelectionType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.DualMapSelectionType > App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.DualMapSelectionType = (short)App.SharedConnectedDevice.LimitTableData.DualMapSelectionTypeMax;
                        limitsList.Add("Dual map selection maximum");
                        threePartWriteDeviceCallback(230, 13, (byte)App.SharedConnectedDevice.SetupTableData.DualMapSelectionType);
                    }
                }

                // Engine shutdown type check: unscaled, index 85.
                if (App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMin != App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMax || ((App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMin == App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMax) && App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.EngineShutdownType < App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.EngineShutdownType = (short)App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMin;
                        limitsList.Add("Engine shutdown type minimum");
                        threePartWriteDeviceCallback(230, 85, (byte)App.SharedConnectedDevice.SetupTableData.EngineShutdownType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.EngineShutdownType > App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.EngineShutdownType = (short)App.SharedConnectedDevice.LimitTableData.EngineShutdownTypeMax;
                        limitsList.Add("Engine shutdown type maximum");
                        threePartWriteDeviceCallback(230, 85, (byte)App.SharedConnectedDevice.SetupTableData.EngineShutdownType);
                    }
                }

                // Tacho output pulses per RPM check: unscaled, index 45.
                if (App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMin != App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMax || ((App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMin == App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMax) && App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM < App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM = (short)App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMin;
                        limitsList.Add("Tacho output pulses per RPM minimum");
                        threePartWriteDeviceCallback(230, 45, (byte)App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM > App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM = (short)App.SharedConnectedDevice.LimitTableData.TachoOutputPulsesPerRPMMax;
                        limitsList.Add("Tacho output pulses per RPM maximum");
                        threePartWriteDeviceCallback(230, 45, (byte)App.SharedConnectedDevice.SetupTableData.TachoOutputPulsesPerRPM);
                    }
                }

                // Auxiliary one check: unscaled, index 78.
                if (App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMin != App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMax || ((App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMin == App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMax) && App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AuxiliaryOne < App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AuxiliaryOne = (short)App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMin;
                        limitsList.Add("Auxiliary 1 minimum");
                        threePartWriteDeviceCallback(230, 78, (byte)App.SharedConnectedDevice.SetupTableData.AuxiliaryOne);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AuxiliaryOne > App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AuxiliaryOne = (short)App.SharedConnectedDevice.LimitTableData.AuxiliaryOneMax;
                        limitsList.Add("Auxiliary 1 maximum");
                        threePartWriteDeviceCallback(230, 78, (byte)App.SharedConnectedDevice.SetupTableData.AuxiliaryOne);
                    }
                }

                // Auxiliary two check: unscaled, index 97.
                if (App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMin != App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMax || ((App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMin == App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMax) && App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo < App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo = (short)App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMin;
                        limitsList.Add("Auxiliary 2 minimum");
                        threePartWriteDeviceCallback(230, 97, (byte)App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo > App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo = (short)App.SharedConnectedDevice.LimitTableData.AuxiliaryTwoMax;
                        limitsList.Add("Auxiliary 2 maximum");
                        threePartWriteDeviceCallback(230, 97, (byte)App.SharedConnectedDevice.SetupTableData.AuxiliaryTwo);
                    }
                }

                // Coil pack combination type check: unscaled, index 86. The alert label calls it
                // the ignition coil combination.
                if (App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMin != App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMax || ((App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMin == App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMax) && App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID < App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID = (short)App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMin;
                        limitsList.Add("Ignition coil combination minimum");
                        threePartWriteDeviceCallback(230, 86, (byte)App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID > App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID = (short)App.SharedConnectedDevice.LimitTableData.CoilPackCombinationTypeIDMax;
                        limitsList.Add("Ignition coil combination maximum");
                        threePartWriteDeviceCallback(230, 86, (byte)App.SharedConnectedDevice.SetupTableData.CoilPackCombinationTypeID);
                    }
                }

                // Crank sensor type check: unscaled, index 159.
                if (App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMin != App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMax || ((App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMin == App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMax) && App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.CrankSensorType < App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.CrankSensorType = (short)App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMin;
                        limitsList.Add("Crank sensor type minimum");
                        threePartWriteDeviceCallback(230, 159, (byte)App.SharedConnectedDevice.SetupTableData.CrankSensorType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.CrankSensorType > App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.CrankSensorType = (short)App.SharedConnectedDevice.LimitTableData.CrankSensorTypeMax;
                        limitsList.Add("Crank sensor type maximum");
                        threePartWriteDeviceCallback(230, 159, (byte)App.SharedConnectedDevice.SetupTableData.CrankSensorType);
                    }
                }

                // Gear teeth check: unscaled, index 1.
                if (App.SharedConnectedDevice.LimitTableData.GearTeethMin != App.SharedConnectedDevice.LimitTableData.GearTeethMax || ((App.SharedConnectedDevice.LimitTableData.GearTeethMin == App.SharedConnectedDevice.LimitTableData.GearTeethMax) && App.SharedConnectedDevice.LimitTableData.GearTeethMin != 255))
                {
                    // Example: with limits 12/60 and a stored value of 8, the value becomes 12 and
                    // a write of 12 is sent.
                    if (App.SharedConnectedDevice.SetupTableData.GearTeeth < App.SharedConnectedDevice.LimitTableData.GearTeethMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.GearTeeth = (short)App.SharedConnectedDevice.LimitTableData.GearTeethMin;
                        limitsList.Add("Gear teeth minimum");
                        threePartWriteDeviceCallback(230, 1, (byte)App.SharedConnectedDevice.SetupTableData.GearTeeth);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.GearTeeth > App.SharedConnectedDevice.LimitTableData.GearTeethMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.GearTeeth = (short)App.SharedConnectedDevice.LimitTableData.GearTeethMax;
                        limitsList.Add("Gear teeth maximum");
                        threePartWriteDeviceCallback(230, 1, (byte)App.SharedConnectedDevice.SetupTableData.GearTeeth);
                    }
                }

                // Timing sensor check: unscaled, index 0.
                if (App.SharedConnectedDevice.LimitTableData.TimingSensorMin != App.SharedConnectedDevice.LimitTableData.TimingSensorMax || ((App.SharedConnectedDevice.LimitTableData.TimingSensorMin == App.SharedConnectedDevice.LimitTableData.TimingSensorMax) && App.SharedConnectedDevice.LimitTableData.TimingSensorMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.TimingSensor < App.SharedConnectedDevice.LimitTableData.TimingSensorMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.TimingSensor = (short)App.SharedConnectedDevice.LimitTableData.TimingSensorMin;
                        limitsList.Add("Timing sensor minimum");
                        threePartWriteDeviceCallback(230, 0, (byte)App.SharedConnectedDevice.SetupTableData.TimingSensor);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.TimingSensor > App.SharedConnectedDevice.LimitTableData.TimingSensorMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.TimingSensor = (short)App.SharedConnectedDevice.LimitTableData.TimingSensorMax;
                        limitsList.Add("Timing sensor maximum");
                        threePartWriteDeviceCallback(230, 0, (byte)App.SharedConnectedDevice.SetupTableData.TimingSensor);
                    }
                }

                // Ignition coil type check: unscaled, index 2.
                if (App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin != App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMax || ((App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin == App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMax) && App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.IgnitionCoilType < App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IgnitionCoilType = (short)App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMin;
                        limitsList.Add("Ignition coil type minimum");
                        threePartWriteDeviceCallback(230, 2, (byte)App.SharedConnectedDevice.SetupTableData.IgnitionCoilType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IgnitionCoilType > App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IgnitionCoilType = (short)App.SharedConnectedDevice.LimitTableData.IgnitionCoilTypeMax;
                        limitsList.Add("Ignition coil type maximum");
                        threePartWriteDeviceCallback(230, 2, (byte)App.SharedConnectedDevice.SetupTableData.IgnitionCoilType);
                    }
                }

                // Max trailing degrees check: unscaled, index 64.
                if (App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMin != App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMax || ((App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMin == App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMax) && App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees < App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees = (short)App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMin;
                        limitsList.Add("Maximum trailing minimum");
                        threePartWriteDeviceCallback(230, 64, (byte)App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees > App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees = (short)App.SharedConnectedDevice.LimitTableData.MaxTrailingDegreesMax;
                        limitsList.Add("Maximum trailing maximum");
                        threePartWriteDeviceCallback(230, 64, (byte)App.SharedConnectedDevice.SetupTableData.MaxTrailingDegrees);
                    }
                }

                // Maximum timing check: unscaled, index 62.
                if (App.SharedConnectedDevice.LimitTableData.MaximumTimingMin != App.SharedConnectedDevice.LimitTableData.MaximumTimingMax || ((App.SharedConnectedDevice.LimitTableData.MaximumTimingMin == App.SharedConnectedDevice.LimitTableData.MaximumTimingMax) && App.SharedConnectedDevice.LimitTableData.MaximumTimingMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.MaximumTiming < App.SharedConnectedDevice.LimitTableData.MaximumTimingMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.MaximumTiming = (short)App.SharedConnectedDevice.LimitTableData.MaximumTimingMin;
                        limitsList.Add("Maximum timing minimum");
                        threePartWriteDeviceCallback(230, 62, (byte)App.SharedConnectedDevice.SetupTableData.MaximumTiming);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MaximumTiming > App.SharedConnectedDevice.LimitTableData.MaximumTimingMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.MaximumTiming = (short)App.SharedConnectedDevice.LimitTableData.MaximumTimingMax;
                        limitsList.Add("Maximum timing maximum");
                        threePartWriteDeviceCallback(230, 62, (byte)App.SharedConnectedDevice.SetupTableData.MaximumTiming);
                    }
                }

                // Coil charge time low is stored at ten times the scale of its limits. Here
                // Convert.ToInt32 is applied to the scaled bound in the comparison as well as in
                // the assignment.
                if (App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMin != App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMax || ((App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMin == App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMax) && App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMin != 255))
                {
                    // Example: with limits 2/8, the allowed stored range is 20 to 80. A stored 15
                    // becomes 20 and is written with index 92.
                    if (App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMin * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMin * 10);
                        limitsList.Add("Coil charge time low minimum");
                        threePartWriteDeviceCallback(230, 92, (byte)App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMax * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.CoilChargeTimeLowMax * 10);
                        limitsList.Add("Coil charge time low maximum");
                        threePartWriteDeviceCallback(230, 92, (byte)App.SharedConnectedDevice.SetupTableData.CoilChargeTimeLow);
                    }
                }

                // Coil charge time high uses the same times-ten scaling as the low time, with
                // index 82.
                if (App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMin != App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMax || ((App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMin == App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMax) && App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMin != 255))
                {
                    // Example: with limits 3/9, a stored 100 is above 90, so it is lowered to 90.
                    if (App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMin * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMin * 10);
                        limitsList.Add("Coil charge time high minimum");
                        threePartWriteDeviceCallback(230, 82, (byte)App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMax * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.CoilChargeTimeHighMax * 10);
                        limitsList.Add("Coil charge time high maximum");
                        threePartWriteDeviceCallback(230, 82, (byte)App.SharedConnectedDevice.SetupTableData.CoilChargeTimeHigh);
                    }
                }

                // Timing graph split check: unscaled, index 60.
                if (App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMin != App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMax || ((App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMin == App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMax) && App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.TimingGraphSplit < App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.TimingGraphSplit = (short)App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMin;
                        limitsList.Add("Timing graph split minimum");
                        threePartWriteDeviceCallback(230, 60, (byte)App.SharedConnectedDevice.SetupTableData.TimingGraphSplit);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.TimingGraphSplit > App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.TimingGraphSplit = (short)App.SharedConnectedDevice.LimitTableData.TimingGraphSplitMax;
                        limitsList.Add("Timing graph split maximum");
                        threePartWriteDeviceCallback(230, 60, (byte)App.SharedConnectedDevice.SetupTableData.TimingGraphSplit);
                    }
                }

                // Time tuning mode check: unscaled, index 109. The alert label calls it the timing
                // tune mode.
                if (App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin != App.SharedConnectedDevice.LimitTableData.TimeTuningModeMax || ((App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin == App.SharedConnectedDevice.LimitTableData.TimeTuningModeMax) && App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.TimeTuningMode < App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.TimeTuningMode = (short)App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin;
                        limitsList.Add("Timing tune mode minimum");
                        threePartWriteDeviceCallback(230, 109, (byte)App.SharedConnectedDevice.SetupTableData.TimeTuningMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.TimeTuningMode > App.SharedConnectedDevice.LimitTableData.TimeTuningModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.TimeTuningMode = (short)App.SharedConnectedDevice.LimitTableData.TimeTuningModeMax;
                        limitsList.Add("Timing tune mode maximum");
                        threePartWriteDeviceCallback(230, 109, (byte)App.SharedConnectedDevice.SetupTableData.TimeTuningMode);
                    }
                }

                // Injection type check: unscaled, index 72.
                if (App.SharedConnectedDevice.LimitTableData.InjectionTypeMin != App.SharedConnectedDevice.LimitTableData.InjectionTypeMax || ((App.SharedConnectedDevice.LimitTableData.InjectionTypeMin == App.SharedConnectedDevice.LimitTableData.InjectionTypeMax) && App.SharedConnectedDevice.LimitTableData.InjectionTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.InjectionType < App.SharedConnectedDevice.LimitTableData.InjectionTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.InjectionType = (short)App.SharedConnectedDevice.LimitTableData.InjectionTypeMin;
                        limitsList.Add("Injection type minimum");
                        threePartWriteDeviceCallback(230, 72, (byte)App.SharedConnectedDevice.SetupTableData.InjectionType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.InjectionType > App.SharedConnectedDevice.LimitTableData.InjectionTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.InjectionType = (short)App.SharedConnectedDevice.LimitTableData.InjectionTypeMax;
                        limitsList.Add("Injection type maximum");
                        threePartWriteDeviceCallback(230, 72, (byte)App.SharedConnectedDevice.SetupTableData.InjectionType);
                    }
                }

                // Max injection time is stored at ten times the scale of its limits.
                if (App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMin != App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMax || ((App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMin == App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMax) && App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.MaxInjectionTime < App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMin * 10)
                    {
                        // The short cast applies to the limit alone, before the multiplication by
                        // 10, so the stored value is that integer times ten. Example: a minimum of
                        // 3 stores 30.
                        App.SharedConnectedDevice.SetupTableData.MaxInjectionTime = (short)App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMin * 10;
                        limitsList.Add("Max injection time minimum");
                        // Written with index 42, after the scaled value has been stored in the
                        // field.
                        threePartWriteDeviceCallback(230, 42, (byte)App.SharedConnectedDevice.SetupTableData.MaxInjectionTime);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MaxInjectionTime > App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMax * 10)
                    {
                        App.SharedConnectedDevice.SetupTableData.MaxInjectionTime = (short)App.SharedConnectedDevice.LimitTableData.MaxInjectionTimeMax * 10;
                        limitsList.Add("Max injection timemaximum");
                        threePartWriteDeviceCallback(230, 42, (byte)App.SharedConnectedDevice.SetupTableData.MaxInjectionTime);
                    }
                }

                // Fuel cut vacuum is stored at a hundred times the scale of its limits. The
                // comparison divides the stored value by 100, rather than multiplying the bounds.
                if (App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMin != App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMax || ((App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMin == App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMax) && App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMin != 255))
                {
                    // Example: with limits 2/6 and a stored value of 150, integer division gives
                    // 1, which is below 2, so the field becomes 200. A stored 250 gives 2 and is
                    // kept.
                    if (App.SharedConnectedDevice.SetupTableData.FuelCutVacuum / 100 < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMin))
                    {
                        // The bound is multiplied back by 100 before storing, so the field keeps
                        // its hundredfold scale. It is written with index 16.
                        App.SharedConnectedDevice.SetupTableData.FuelCutVacuum = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMin * 100);
                        limitsList.Add("Fuel cut vacuum minimum");
                        threePartWriteDeviceCallback(230, 16, (byte)App.SharedConnectedDevice.SetupTableData.FuelCutVacuum);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelCutVacuum / 100 > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMax))
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelCutVacuum = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutVacuumMax * 100);
                        limitsList.Add("Fuel cut vacuum maximum");
                        threePartWriteDeviceCallback(230, 16, (byte)App.SharedConnectedDevice.SetupTableData.FuelCutVacuum);
                    }
                }

                // Fuel cut RPM is stored in hundreds of RPM. The bounds are divided by 100, as for
                // the RPM range.
                if (App.SharedConnectedDevice.LimitTableData.FuelCutRPMMin != App.SharedConnectedDevice.LimitTableData.FuelCutRPMMax || ((App.SharedConnectedDevice.LimitTableData.FuelCutRPMMin == App.SharedConnectedDevice.LimitTableData.FuelCutRPMMax) && App.SharedConnectedDevice.LimitTableData.FuelCutRPMMin != 255))
                {
                    // Example: with limits 3000/8000, the stored range is 30 to 80. A stored 85
                    // becomes 80 and is written with index 15.
                    if (App.SharedConnectedDevice.SetupTableData.FuelCutRPM < App.SharedConnectedDevice.LimitTableData.FuelCutRPMMin / 100)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelCutRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutRPMMin / 100);
                        limitsList.Add("Fuel cut rpm minimum");
                        threePartWriteDeviceCallback(230, 15, (byte)App.SharedConnectedDevice.SetupTableData.FuelCutRPM);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelCutRPM > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutRPMMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelCutRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutRPMMax / 100);
                        limitsList.Add("Fuel cut rpm maximum");
                        threePartWriteDeviceCallback(230, 15, (byte)App.SharedConnectedDevice.SetupTableData.FuelCutRPM);
                    }
                }

                // Fuel cut TPS is compared directly with its bounds. Convert.ToInt32 is used only
                // to fit the bounds into the stored field.
                if (App.SharedConnectedDevice.LimitTableData.FuelCutTPSMin != App.SharedConnectedDevice.LimitTableData.FuelCutTPSMax || ((App.SharedConnectedDevice.LimitTableData.FuelCutTPSMin == App.SharedConnectedDevice.LimitTableData.FuelCutTPSMax) && App.SharedConnectedDevice.LimitTableData.FuelCutTPSMin != 255))
                {
                    // Example: with limits 10/90, a stored 5 becomes 10 and is written with index
                    // 107.
                    if (App.SharedConnectedDevice.SetupTableData.FuelCutTPS < App.SharedConnectedDevice.LimitTableData.FuelCutTPSMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelCutTPS = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutTPSMin);
                        limitsList.Add("Fuel cut tps minimum");
                        threePartWriteDeviceCallback(230, 107, (byte)App.SharedConnectedDevice.SetupTableData.FuelCutTPS);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelCutTPS > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutTPSMax))
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelCutTPS = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelCutTPSMax);
                        limitsList.Add("Fuel cut tps maximum");
                        threePartWriteDeviceCallback(230, 107, (byte)App.SharedConnectedDevice.SetupTableData.FuelCutTPS);
                    }
                }

                // TPS gain check: unscaled, index 76.
                if (App.SharedConnectedDevice.LimitTableData.TPSGainMin != App.SharedConnectedDevice.LimitTableData.TPSGainMax || ((App.SharedConnectedDevice.LimitTableData.TPSGainMin == App.SharedConnectedDevice.LimitTableData.TPSGainMax) && App.SharedConnectedDevice.LimitTableData.TPSGainMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.TPSGain < App.SharedConnectedDevice.LimitTableData.TPSGainMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.TPSGain = (short)App.SharedConnectedDevice.LimitTableData.TPSGainMin;
                        limitsList.Add("TPS gain minimum");
                        threePartWriteDeviceCallback(230, 76, (byte)App.SharedConnectedDevice.SetupTableData.TPSGain);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.TPSGain > App.SharedConnectedDevice.LimitTableData.TPSGainMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.TPSGain = (short)App.SharedConnectedDevice.LimitTableData.TPSGainMax;
                        limitsList.Add("TPS gain maximum");
                        threePartWriteDeviceCallback(230, 76, (byte)App.SharedConnectedDevice.SetupTableData.TPSGain);
                    }
                }

                // Injection sync tooth check: unscaled, index 71.
                if (App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin != App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMax || ((App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin == App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMax) && App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth < App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth = (short)App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin;
                        limitsList.Add("Injection sync tooth minimum");
                        threePartWriteDeviceCallback(230, 71, (byte)App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth > App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth = (short)App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMax;
                        limitsList.Add("Injection sync tooth maximum");
                        threePartWriteDeviceCallback(230, 71, (byte)App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth);
                    }
                }

                // Fuel tuning mode check: unscaled, index 59.
                if (App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin != App.SharedConnectedDevice.LimitTableData.FuelTuningModeMax || ((App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin == App.SharedConnectedDevice.LimitTableData.FuelTuningModeMax) && App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.FuelTuningMode < App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelTuningMode = (short)App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin;
                        limitsList.Add("Fuel tuning mode minimum");
                        threePartWriteDeviceCallback(230, 59, (byte)App.SharedConnectedDevice.SetupTableData.FuelTuningMode);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelTuningMode > App.SharedConnectedDevice.LimitTableData.FuelTuningModeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelTuningMode = (short)App.SharedConnectedDevice.LimitTableData.FuelTuningModeMax;
                        limitsList.Add("Fuel tuning mode maximum");
                        threePartWriteDeviceCallback(230, 59, (byte)App.SharedConnectedDevice.SetupTableData.FuelTuningMode);
                    }
                }

                // Throttle selection type check: unscaled, index 63.
                if (App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMin != App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMax || ((App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMax) && App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType < App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType = (short)App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMin;
                        limitsList.Add("Throttle selection minimum");
                        threePartWriteDeviceCallback(230, 63, (byte)App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType > App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType = (short)App.SharedConnectedDevice.LimitTableData.ThrottleSelectionTypeMax;
                        limitsList.Add("Throttle selection maximum");
                        threePartWriteDeviceCallback(230, 63, (byte)App.SharedConnectedDevice.SetupTableData.ThrottleSelectionType);
                    }
                }

                // The number of trim injectors is clamped here, before the trim block below reads
                // it. The block below decides whether to send the trim writes from this corrected
                // count.
                if (App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin != App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax || ((App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin == App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax) && App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin != 255))
                {
                    // Example: with limits 0/8 and a stored value of 10, the count becomes 8. The
                    // injector trims below can then still be written.
                    if (App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors < App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors = (short)App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMin;
                        limitsList.Add("No of injectors minimum");
                        threePartWriteDeviceCallback(230, 153, (byte)App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors > App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors = (short)App.SharedConnectedDevice.LimitTableData.NumberOfTrimInjectorsMax;
                        limitsList.Add("No of injectors maximum");
                        threePartWriteDeviceCallback(230, 153, (byte)App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors);
                    }
                }

                // Records whether any injector trim was out of range. Unlike the checks above, the
                // trims use a fixed range written into the code, not a pair from the limit table.
                bool limitsInjTrim = false;
                // All eight trims are checked against the fixed range 180 to 220, inclusive at
                // both ends. Example: a single trim of 179 or 221 makes the whole condition true,
                // while 180 and 220 both pass.
                if (App.SharedConnectedDevice.SetupTableData.INJ1TrimValue > 220 || App.SharedConnectedDevice.SetupTableData.INJ1TrimValue < 180 ||
                    App.SharedConnectedDevice.SetupTableData.INJ2TrimValue > 220 || App.SharedConnectedDevice.SetupTableData.INJ2TrimValue < 180 ||
                    App.SharedConnectedDevice.SetupTableData.INJ3TrimValue > 220 || App.SharedConnectedDevice.SetupTableData.INJ3TrimValue < 180 ||
                    App.SharedConnectedDevice.SetupTableData.INJ4TrimValue > 220 || App.SharedConnectedDevice.SetupTableData.INJ4TrimValue < 180 ||
                    App.SharedConnectedDevice.SetupTableData.INJ5TrimValue > 220 || App.SharedConnectedDevice.SetupTableData.INJ5TrimValue < 180 ||
                    App.SharedConnectedDevice.SetupTableData.INJ6TrimValue > 220 || App.SharedConnectedDevice.SetupTableData.INJ6TrimValue < 180 ||
                    App.SharedConnectedDevice.SetupTableData.INJ7TrimValue > 220 || App.SharedConnectedDevice.SetupTableData.INJ7TrimValue < 180 ||
                    App.SharedConnectedDevice.SetupTableData.INJ8TrimValue > 220 || App.SharedConnectedDevice.SetupTableData.INJ8TrimValue < 180)
                {
                    // If one trim is out of range, all eight are reset, not just the one that
                    // failed.
                    limitsInjTrim = true;
                    // The stored trims are reset to 200 even when the trim writes below are
                    // skipped because the injector count is zero.
                    App.SharedConnectedDevice.SetupTableData.INJ1TrimValue = 200;
                    App.SharedConnectedDevice.SetupTableData.INJ2TrimValue = 200;
                    App.SharedConnectedDevice.SetupTableData.INJ3TrimValue = 200;
                    App.SharedConnectedDevice.SetupTableData.INJ4TrimValue = 200;
                    App.SharedConnectedDevice.SetupTableData.INJ5TrimValue = 200;
                    App.SharedConnectedDevice.SetupTableData.INJ6TrimValue = 200;
                    App.SharedConnectedDevice.SetupTableData.INJ7TrimValue = 200;
                    App.SharedConnectedDevice.SetupTableData.INJ8TrimValue = 200;
                }

                // The single & evaluates both bool operands. For bools the result is the same as
                // &&. The writes and the alert line only happen when at least one trim injector is
                // configured and a reset took place.
                if (App.SharedConnectedDevice.SetupTableData.NumberOfTrimInjectors > 0 & limitsInjTrim)
                {
                    // Eight consecutive writes with indices 145 to 152 each send the literal 200,
                    // not the field values. They therefore match the reset values set above.
                    threePartWriteDeviceCallback(230, 145, (byte)200);
                    threePartWriteDeviceCallback(230, 146, (byte)200);
                    threePartWriteDeviceCallback(230, 147, (byte)200);
                    threePartWriteDeviceCallback(230, 148, (byte)200);
                    threePartWriteDeviceCallback(230, 149, (byte)200);
                    threePartWriteDeviceCallback(230, 150, (byte)200);
                    threePartWriteDeviceCallback(230, 151, (byte)200);
                    threePartWriteDeviceCallback(230, 152, (byte)200);
                    // One alert line covers all eight trim writes. The percentage in the text is
                    // fixed wording; the raw value written is 200.
                    limitsList.Add("Injector trim limits reset to 100%.");
                }

                // Adjustment type check: unscaled, index 136.
                if (App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMin != App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMax || ((App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMin == App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMax) && App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AdjustmentType < App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AdjustmentType = (short)App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMin;
                        limitsList.Add("Adjustment type minimum");
                        threePartWriteDeviceCallback(230, 136, (byte)App.SharedConnectedDevice.SetupTableData.AdjustmentType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AdjustmentType > App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AdjustmentType = (short)App.SharedConnectedDevice.LimitTableData.AdjustmentTypeMax;
                        limitsList.Add("Adjustment type maximum");
                        threePartWriteDeviceCallback(230, 136, (byte)App.SharedConnectedDevice.SetupTableData.AdjustmentType);
                    }
                }

                // Pre start prime pulse check: unscaled, index 4.
                if (App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMin != App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMax || ((App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMin == App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMax) && App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse < App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse = (short)App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMin;
                        limitsList.Add("Pre start prime pulse minimum");
                        threePartWriteDeviceCallback(230, 4, (byte)App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse > App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse = (short)App.SharedConnectedDevice.LimitTableData.PreStartPrimePulseMax;
                        limitsList.Add("Pre start prime pulse maximum");
                        threePartWriteDeviceCallback(230, 4, (byte)App.SharedConnectedDevice.SetupTableData.PreStartPrimePulse);
                    }
                }

                // Post start enrichment is stored at ten times the scale of its limits.
                if (App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMin != App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMax || ((App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMin == App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMax) && App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMin != 255))
                {
                    // Example: with limits 5/50, the stored range is 50 to 500. A stored 40
                    // becomes 50 and is written with index 43.
                    if (App.SharedConnectedDevice.SetupTableData.PostStartEnrichment < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMin * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.PostStartEnrichment = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMin * 10);
                        limitsList.Add("Post start enrichment minimum");
                        threePartWriteDeviceCallback(230, 43, (byte)App.SharedConnectedDevice.SetupTableData.PostStartEnrichment);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.PostStartEnrichment > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMax * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.PostStartEnrichment = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.PostStartEnrichmentMax * 10);
                        limitsList.Add("Post start enrichment maximum");
                        threePartWriteDeviceCallback(230, 43, (byte)App.SharedConnectedDevice.SetupTableData.PostStartEnrichment);
                    }
                }

                // Accelerator pump type check: unscaled, index 37.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType < App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMin;
                        limitsList.Add("Accelerator pump minimum");
                        threePartWriteDeviceCallback(230, 37, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType > App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTypeMax;
                        limitsList.Add("Accelerator pump maximum");
                        threePartWriteDeviceCallback(230, 37, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpType);
                    }
                }


                // The vacuum percentage enrichment of the accelerator pump is stored at ten times
                // the scale of its limits. Its alert label calls it MAP enrichment.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMin != 255))
                {
                    // Example: with limits 1/20, the stored range is 10 to 200. A stored 250 fails
                    // the lower test and is lowered to 200.
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMin * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMin * 10);
                        limitsList.Add("MAP enrichment minimum");
                        // Written with index 24, from the field after the scaled bound has been
                        // stored.
                        threePartWriteDeviceCallback(230, 24, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMax * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumPercentageEnrichmentMax * 10);
                        limitsList.Add("MAP enrichment maximum");
                        threePartWriteDeviceCallback(230, 24, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumPercentageEnrichment);
                    }
                }

                // Accelerator pump vacuum sensitivity check: unscaled, index 23. Its alert label
                // calls it MAP sensitivity.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity < App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMin;
                        limitsList.Add("MAP sensitivity minimum");
                        threePartWriteDeviceCallback(230, 23, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity > App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumSensitivityMax;
                        limitsList.Add("MAP sensitivity maximum");
                        threePartWriteDeviceCallback(230, 23, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumSensitivity);
                    }
                }

                // The accelerator pump vacuum max RPM is stored in hundreds of RPM. Here the
                // divided bounds pass through Convert.ToInt32 in both comparisons.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMin != 255))
                {
                    // Example: with limits 1000/6000, the stored range is 10 to 60. A stored 8
                    // becomes 10 and is written with index 25.
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMin / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMin / 100);
                        limitsList.Add("MAP max rpm minimum");
                        threePartWriteDeviceCallback(230, 25, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumMaxRPMMax / 100);
                        limitsList.Add("MAP max rpm maximum");
                        threePartWriteDeviceCallback(230, 25, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumMaxRPM);
                    }
                }

                // Accelerator pump vacuum strokes check: unscaled, index 121.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes < App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMin;
                        limitsList.Add("MAP strokes minimum");
                        threePartWriteDeviceCallback(230, 121, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes > App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpVacuumStrokesMax;
                        limitsList.Add("MAP strokes maximum");
                        threePartWriteDeviceCallback(230, 121, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpVacuumStrokes);
                    }
                }

                // The TPS percentage enrichment of the accelerator pump is stored at ten times the
                // scale of its limits, the same as the vacuum enrichment above.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMin != 255))
                {
                    // Example: with limits 2/30, the stored range is 20 to 300. A stored 10
                    // becomes 20 and is written with index 27.
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMin * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMin * 10);
                        limitsList.Add("TPS enrichment minimum");
                        threePartWriteDeviceCallback(230, 27, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMax * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSPercentageEnrichmentMax * 10);
                        limitsList.Add("TPS enrichment maximum");
                        threePartWriteDeviceCallback(230, 27, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSPercentageEnrichment);
                    }
                }

                // Accelerator pump TPS sensitivity check: unscaled, index 26.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity < App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMin;
                        limitsList.Add("TPS sensitivity minimum");
                        threePartWriteDeviceCallback(230, 26, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity > App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSSensitivityMax;
                        limitsList.Add("TPS sensitivity maximum");
                        threePartWriteDeviceCallback(230, 26, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSSensitivity);
                    }
                }

                // The accelerator pump TPS max RPM is stored in hundreds of RPM.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMin != 255))
                {
                    // Example: with limits 2000/7000, a stored 75 is above 70, so it is lowered to
                    // 70 and written with index 28.
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMin / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMin / 100);
                        limitsList.Add("TPS max rpm minimum");
                        threePartWriteDeviceCallback(230, 28, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSMaxRPMMax / 100);
                        limitsList.Add("TPS max rpm maximum");
                        threePartWriteDeviceCallback(230, 28, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSMaxRPM);
                    }
                }

                // Accelerator pump TPS strokes check: unscaled, index 120.
                if (App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMin != App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMax || ((App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMin == App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMax) && App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes < App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMin;
                        limitsList.Add("TPS strokes minimum");
                        threePartWriteDeviceCallback(230, 120, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes > App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes = (short)App.SharedConnectedDevice.LimitTableData.AcceleratorPumpTPSStrokesMax;
                        limitsList.Add("TPS strokes maximum");
                        threePartWriteDeviceCallback(230, 120, (byte)App.SharedConnectedDevice.SetupTableData.AcceleratorPumpTPSStrokes);
                    }
                }

                // Besides clamping, this guard also controls whether the dual injectors menu item
                // is visible. The else-if further down is the exact opposite of this guard, so
                // every run sets the visibility one way or the other.
                if (App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin != App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMax ||
                    ((App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMax) && App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin != 255))
                {
                    // The menu item is shown whenever the micro fueling limits are active,
                    // including when the stored value is already in range.
                    dualInjectorsMenuItem.IsVisible = true;
                    // Example: with limits 1/2 and a stored value of 0, the value becomes 1 and is
                    // written with index 102.
                    if (App.SharedConnectedDevice.SetupTableData.MicroFuelingType < App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.MicroFuelingType = (short)App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin;
                        limitsList.Add("Injection method minimum");
                        threePartWriteDeviceCallback(230, 102, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MicroFuelingType > App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.MicroFuelingType = (short)App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMax;
                        limitsList.Add("Injection method maximum");
                        threePartWriteDeviceCallback(230, 102, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingType);
                    }
                }
                else if (App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMax && App.SharedConnectedDevice.LimitTableData.MicroFuelingTypeMin == 255)
                {
                    // The menu item is hidden, and the micro fueling type itself is neither
                    // checked nor written.
                    dualInjectorsMenuItem.IsVisible = false;
                }

                // Micro fueling injector ratio adjustment check: unscaled, index 66. Its alert
                // label calls it the injector ratio.
                if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin != App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMax || ((App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMax) && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment < App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment = (short)App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMin;
                        limitsList.Add("Injector ratio minimum");
                        threePartWriteDeviceCallback(230, 66, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment > App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment = (short)App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorRatioAdjustmentMax;
                        limitsList.Add("Injector ratio maximum");
                        threePartWriteDeviceCallback(230, 66, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorRatioAdjustment);
                    }
                }

                // Micro fueling injector duty limit check: unscaled, index 65.
                if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin != App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMax || ((App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMax) && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit < App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit = (short)App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMin;
                        limitsList.Add("Injection duty limit minimum");
                        threePartWriteDeviceCallback(230, 65, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit > App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit = (short)App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectorDutyLimitMax;
                        limitsList.Add("Injection duty limit maximum");
                        threePartWriteDeviceCallback(230, 65, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectorDutyLimit);
                    }
                }

                // The micro fueling injection time limit is stored at ten times the scale of its
                // limits.
                if (App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin != App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMax || ((App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin == App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMax) && App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin != 255))
                {
                    // Example: with limits 1/10, the stored range is 10 to 100. A stored 120 is
                    // lowered to 100 and written with index 67.
                    if (App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMin * 10);
                        limitsList.Add("Injection time limit minimum");
                        threePartWriteDeviceCallback(230, 67, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMax * 10))
                    {
                        App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.MicroFuelingInjectionTimeLimitMax * 10);
                        limitsList.Add("Injection time limit maximum");
                        threePartWriteDeviceCallback(230, 67, (byte)App.SharedConnectedDevice.SetupTableData.MicroFuelingInjectionTimeLimit);
                    }
                }

                // The idle control target RPM is stored in hundreds of RPM.
                if (App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMin != App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMax || ((App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMin == App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMax) && App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMin != 255))
                {
                    // Example: with limits 600/1500, the stored range is 6 to 15. A stored 4
                    // becomes 6 and is written with index 35.
                    if (App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM < App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMin / 100)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMin / 100);
                        limitsList.Add("Idle target rpm minimum");
                        threePartWriteDeviceCallback(230, 35, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.IdleControlTargetRPMMax / 100);
                        limitsList.Add("Idle target rpm maximum");
                        threePartWriteDeviceCallback(230, 35, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlTargetRPM);
                    }
                }

                // Idle control start opening percentage check: unscaled, index 36.
                if (App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMin != App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMax || ((App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMin == App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMax) && App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage < App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage = (short)App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMin;
                        limitsList.Add("Idle start opening minimum");
                        threePartWriteDeviceCallback(230, 36, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage > App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage = (short)App.SharedConnectedDevice.LimitTableData.IdleControlStartOpeningPercentageMax;
                        limitsList.Add("Idle start opening maximum");
                        threePartWriteDeviceCallback(230, 36, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlStartOpeningPercentage);
                    }
                }

                // Idle control open response time check: unscaled, index 53.
                if (App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMin != App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMax || ((App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMin == App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMax) && App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime < App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime = (short)App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMin;
                        limitsList.Add("Idle open response time minimum");
                        threePartWriteDeviceCallback(230, 53, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime > App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime = (short)App.SharedConnectedDevice.LimitTableData.IdleControlOpenResponseTimeMax;
                        limitsList.Add("Idle open response time maximum");
                        threePartWriteDeviceCallback(230, 53, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlOpenResponseTime);
                    }
                }

                // Idle control close response time check: unscaled, index 54.
                if (App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMin != App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMax || ((App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMin == App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMax) && App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime < App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime = (short)App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMin;
                        limitsList.Add("Idle close response time minimum");
                        threePartWriteDeviceCallback(230, 54, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime > App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime = (short)App.SharedConnectedDevice.LimitTableData.IdleControlCloseResponseTimeMax;
                        limitsList.Add("Idle close response time maximum");
                        threePartWriteDeviceCallback(230, 54, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlCloseResponseTime);
                    }
                }

                // Idle control min close duty check: unscaled, index 55.
                if (App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMin != App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMax || ((App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMin == App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMax) && App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty < App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty = (short)App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMin;
                        limitsList.Add("Idle min close duty minimum");
                        threePartWriteDeviceCallback(230, 55, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty > App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty = (short)App.SharedConnectedDevice.LimitTableData.IdleControlMinCloseDutyMax;
                        limitsList.Add("Idle min close dutymaximum");
                        threePartWriteDeviceCallback(230, 55, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlMinCloseDuty);
                    }
                }

                // Idle control max open duty check: unscaled, index 56. Its alert labels use the
                // word "close".
                if (App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMin != App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMax || ((App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMin == App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMax) && App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty < App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty = (short)App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMin;
                        limitsList.Add("Idle max close duty minimum");
                        threePartWriteDeviceCallback(230, 56, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty > App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty = (short)App.SharedConnectedDevice.LimitTableData.IdleControlMaxOpenDutyMax;
                        limitsList.Add("Idle max close duty maximum");
                        threePartWriteDeviceCallback(230, 56, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlMaxOpenDuty);
                    }
                }

                // Idle active TPS check: unscaled, index 17.
                if (App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMin != App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMax || ((App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMin == App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMax) && App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.IdleActiveTPS < App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleActiveTPS = (short)App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMin;
                        limitsList.Add("Idle active tps minimum");
                        threePartWriteDeviceCallback(230, 17, (byte)App.SharedConnectedDevice.SetupTableData.IdleActiveTPS);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IdleActiveTPS > App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleActiveTPS = (short)App.SharedConnectedDevice.LimitTableData.IdleActiveTPSMax;
                        limitsList.Add("Idle active tps maximum");
                        threePartWriteDeviceCallback(230, 17, (byte)App.SharedConnectedDevice.SetupTableData.IdleActiveTPS);
                    }
                }

                // Like the micro fueling guard, this guard also controls whether the idle control
                // menu item is visible. The else-if below covers only the 255/255 pair.
                if (App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin != App.SharedConnectedDevice.LimitTableData.IdleControlTypeMax ||
                    ((App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin == App.SharedConnectedDevice.LimitTableData.IdleControlTypeMax) && App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin != 255))
                {
                    // The idle control menu item is shown whenever the idle control type limits
                    // are active.
                    idleControlMenuItem.IsVisible = true;
                    // Example: with limits 0/2 and a stored value of 3, the value becomes 2 and is
                    // written with index 58.
                    if (App.SharedConnectedDevice.SetupTableData.IdleControlType < App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlType = (short)App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin;
                        limitsList.Add("Idle control type minimum");
                        threePartWriteDeviceCallback(230, 58, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.IdleControlType > App.SharedConnectedDevice.LimitTableData.IdleControlTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.IdleControlType = (short)App.SharedConnectedDevice.LimitTableData.IdleControlTypeMax;
                        limitsList.Add("Idle control type maximum");
                        threePartWriteDeviceCallback(230, 58, (byte)App.SharedConnectedDevice.SetupTableData.IdleControlType);
                    }
                }
                else if (App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin == App.SharedConnectedDevice.LimitTableData.IdleControlTypeMax && App.SharedConnectedDevice.LimitTableData.IdleControlTypeMin == 255)
                {
                    // Hidden for the 255/255 pair. The idle control type is then left unchecked
                    // and is not written.
                    idleControlMenuItem.IsVisible = false;
                }

                // The launch control RPM limiter is stored in hundreds of RPM.
                if (App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMin != App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMax || ((App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMin == App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMax) && App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMin != 255))
                {
                    // Example: with limits 3000/9000, the stored range is 30 to 90. A stored 20
                    // becomes 30 and is written with index 46.
                    if (App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter < App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMin / 100)
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMin / 100);
                        limitsList.Add("Launch rpm limiter minimum");
                        threePartWriteDeviceCallback(230, 46, (byte)App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LaunchControlRPMLimiterMax / 100);
                        limitsList.Add("Launch rpm limiter maximum");
                        threePartWriteDeviceCallback(230, 46, (byte)App.SharedConnectedDevice.SetupTableData.LaunchControlRPMLimiter);
                    }
                }

				// The stored launch timing is normally compared after subtracting an offset of 30.
				// Example: a stored 20 is compared as -10.
				int LaunchTimmingVal = App.SharedConnectedDevice.SetupTableData.LaunchControlTiming - 30;
				// When the limits are exactly 0 and 30, the offset is dropped and the stored value
				// is compared as it is.
				if (App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin == 0 && 
					App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax == 30)
				{
					LaunchTimmingVal = App.SharedConnectedDevice.SetupTableData.LaunchControlTiming;
				}
				// The guard uses the same 255/255 rule as the others. The offset decided above
				// applies inside it.
				if (App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin != App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax || ((App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin == App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax) && App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin != 255))
                {
                    // The comparison uses the offset value, not the stored field.
                    if (LaunchTimmingVal < App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin)
                    {
                        // The correction adds back whatever offset was removed (the stored value
                        // minus the compared value), so the field stays in stored form. Example:
                        // with limits 5/25 and a stored 20, the compared value is -10, which is
                        // below 5, so the field becomes 5 + 20 - (-10) = 35.
                        App.SharedConnectedDevice.SetupTableData.LaunchControlTiming = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMin) + App.SharedConnectedDevice.SetupTableData.LaunchControlTiming - LaunchTimmingVal;
                        limitsList.Add("Launch timing minimum");
                        // Written with index 47, in stored form, after the offset has been
                        // restored.
                        threePartWriteDeviceCallback(230, 47, (byte)App.SharedConnectedDevice.SetupTableData.LaunchControlTiming);
                    }
                    else if (LaunchTimmingVal > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax))
                    {
                        // With limits 0/30 there is no offset, so a stored 40 is above 30 and
                        // becomes 30 + 40 - 40 = 30.
                        App.SharedConnectedDevice.SetupTableData.LaunchControlTiming = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LaunchControlTimingMax) + App.SharedConnectedDevice.SetupTableData.LaunchControlTiming - LaunchTimmingVal;
                        limitsList.Add("Launch timing maximum");
                        threePartWriteDeviceCallback(230, 47, (byte)App.SharedConnectedDevice.SetupTableData.LaunchControlTiming);
                    }
                }

                // Launch control fuel enrichment check: unscaled, index 48.
                if (App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMin != App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMax || ((App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMin == App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMax) && App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment < App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment = (short)App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMin;
                        limitsList.Add("Launch fuel enrichment minimum");
                        threePartWriteDeviceCallback(230, 48, (byte)App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment > App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment = (short)App.SharedConnectedDevice.LimitTableData.LaunchControlFuelEnrichmentMax;
                        limitsList.Add("Launch fuel enrichment maximum");
                        threePartWriteDeviceCallback(230, 48, (byte)App.SharedConnectedDevice.SetupTableData.LaunchControlFuelEnrichment);
                    }
                }

                // Launch activation method type check: unscaled, index 79.
                if (App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMin != App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMax || ((App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMin == App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMax) && App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType < App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType = (short)App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMin;
                        limitsList.Add("Launch activation method minimum");
                        threePartWriteDeviceCallback(230, 79, (byte)App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType > App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType = (short)App.SharedConnectedDevice.LimitTableData.LaunchActivationMethodTypeMax;
                        limitsList.Add("Launch activcation method maximum");
                        threePartWriteDeviceCallback(230, 79, (byte)App.SharedConnectedDevice.SetupTableData.LaunchActivationMethodType);
                    }
                }

                // Launch recover delay check: unscaled, index 161.
                if (App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMin != App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMax || ((App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMin == App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMax) && App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay < App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay = (short)App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMin;
                        limitsList.Add("Launch recover delay minimum");
                        threePartWriteDeviceCallback(230, 161, (byte)App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay > App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay = (short)App.SharedConnectedDevice.LimitTableData.LaunchRecoverDelayMax;
                        limitsList.Add("Launch recover delay maximum");
                        threePartWriteDeviceCallback(230, 161, (byte)App.SharedConnectedDevice.SetupTableData.LaunchRecoverDelay);
                    }
                }

                // Rapid fire frequency check: unscaled, index 162.
                if (App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMin != App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMax || ((App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMin == App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMax) && App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.RapidFireFrequency < App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.RapidFireFrequency = (short)App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMin;
                        limitsList.Add("Rapid fire frequency minimum");
                        threePartWriteDeviceCallback(230, 162, (byte)App.SharedConnectedDevice.SetupTableData.RapidFireFrequency);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.RapidFireFrequency > App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.RapidFireFrequency = (short)App.SharedConnectedDevice.LimitTableData.RapidFireFrequencyMax;
                        limitsList.Add("Rapid fire frequency maximum");
                        threePartWriteDeviceCallback(230, 162, (byte)App.SharedConnectedDevice.SetupTableData.RapidFireFrequency);
                    }
                }

                // The anti-lag enable flag is a bool. Here both sides of each comparison go
                // through Convert.ToInt32, so the flag counts as 0 or 1.
                if (App.SharedConnectedDevice.LimitTableData.AntiLagMin != App.SharedConnectedDevice.LimitTableData.AntiLagMax || ((App.SharedConnectedDevice.LimitTableData.AntiLagMin == App.SharedConnectedDevice.LimitTableData.AntiLagMax) && App.SharedConnectedDevice.LimitTableData.AntiLagMin != 255))
                {
                    // Example: with limits 1/1, a false flag counts as 0, which is below 1, so it
                    // is forced to true.
                    if (Convert.ToInt32(App.SharedConnectedDevice.SetupTableData.AntiLag) < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMin))
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLag = Convert.ToBoolean(App.SharedConnectedDevice.LimitTableData.AntiLagMin);
                        limitsList.Add("Anti lag enabled minimum");
                        // Convert.ToByte sends the flag as 1 or 0 with index 134.
                        threePartWriteDeviceCallback(230, 134, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AntiLag));
                    }
                    else if (Convert.ToInt32(App.SharedConnectedDevice.SetupTableData.AntiLag) > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMax))
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLag = Convert.ToBoolean(App.SharedConnectedDevice.LimitTableData.AntiLagMax);
                        limitsList.Add("Anti lag enabled maximum");
                        threePartWriteDeviceCallback(230, 134, Convert.ToByte(App.SharedConnectedDevice.SetupTableData.AntiLag));
                    }
                }

                // The anti-lag minimum RPM is stored in hundreds of RPM.
                if (App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin != App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMax || ((App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin == App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMax) && App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin != 255))
                {
                    // Example: with limits 2000/6000, a stored 65 is above 60, so it is lowered to
                    // 60 and written with index 135.
                    if (App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM < App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin / 100)
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMin / 100);
                        limitsList.Add("Anti lag min rpm minimum");
                        threePartWriteDeviceCallback(230, 135, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMinimumRPMMax / 100);
                        limitsList.Add("Anti lag min rpm maximum");
                        threePartWriteDeviceCallback(230, 135, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagMinimumRPM);
                    }
                }

				// Anti-lag spark timing uses the same offset of 30 as launch timing. Example: a
				// stored 45 is compared as 15.
				int AntiLagtimingVal = App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming - 30;
				// Exactly 0/30 limits drop the offset, the same rule as for launch timing.
				if (App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin == 0 &&
					App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax == 30)
				{
					AntiLagtimingVal = App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming;
				}
				if (App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin != App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax || ((App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin == App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax) && App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin != 255))
                {
                    // The comparison uses the offset value. The stored field is changed only when
                    // that value falls outside the bounds.
                    if (AntiLagtimingVal < App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin)
                    {
                        // The removed offset is added back. Example: with limits 5/20 and a stored
                        // 30, the compared value is 0, so the field becomes 5 + 30 - 0 = 35.
                        App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMin) + App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming - AntiLagtimingVal;
                        limitsList.Add("Anti lag spark timing minimum");
                        // Written with index 164, in stored form.
                        threePartWriteDeviceCallback(230, 164, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming);
                    }
                    else if (AntiLagtimingVal > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax))
                    {
                        // Example: with limits 5/20 and a stored 60, the compared value is 30,
                        // which is above 20, so the field becomes 20 + 60 - 30 = 50.
                        App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagSparkTimingMax) + App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming - AntiLagtimingVal;
                        limitsList.Add("Anti lag spark timing maximum");
                        threePartWriteDeviceCallback(230, 164, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagSparkTiming);
                    }
                }

                // Anti-lag fuel enrichment check: unscaled, index 165.
                if (App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin != App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMax || ((App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin == App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMax) && App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment < App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment = (short)App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMin;
                        limitsList.Add("Anti lag fuel enrichment minimum");
                        threePartWriteDeviceCallback(230, 165, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment > App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment = (short)App.SharedConnectedDevice.LimitTableData.AntiLagFuelEnrichmentMax;
                        limitsList.Add("Anti lag fuel enrichment maximum");
                        threePartWriteDeviceCallback(230, 165, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagFuelEnrichment);
                    }
                }

                // The anti-lag MAP vacuum cut-off uses the same hundredfold scaling as the fuel
                // cut vacuum: the stored value is divided by 100 for the comparison.
                if (App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin != App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMax || ((App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin == App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMax) && App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin != 255))
                {
                    // Example: with limits 1/5 and a stored value of 50, integer division gives 0,
                    // which is below 1, so the field becomes 100 and is written with index 166.
                    if (App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff / 100 < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin))
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMin * 100);
                        limitsList.Add("Anti lag map vacuum cut off minimum");
                        threePartWriteDeviceCallback(230, 166, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff / 100 > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMax))
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagMapVacuumCutOffMax * 100);
                        limitsList.Add("Anti lag map vacuum cut off maximum");
                        threePartWriteDeviceCallback(230, 166, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagMapVacuumCutOff);
                    }
                }

                // The anti-lag TPS cut-off is compared directly with its bounds and stored through
                // Convert.ToInt32, with index 167.
                if (App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin != App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMax || ((App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin == App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMax) && App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff < App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMin);
                        limitsList.Add("Anti lag tps cut off minimum");
                        threePartWriteDeviceCallback(230, 167, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMax))
                    {
                        App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.AntiLagTPSCutOffMax);
                        limitsList.Add("Anti lag tps cut off maximum");
                        threePartWriteDeviceCallback(230, 167, (byte)App.SharedConnectedDevice.SetupTableData.AntiLagTPSCutOff);
                    }
                }

                // The flat shift delay is stored at half the scale of its limits, so both bounds
                // are divided by 2.
                if (App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin != App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMax || ((App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin == App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMax) && App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin != 255))
                {
                    // Example: with limits 20/200, the stored range is 10 to 100. A stored 5
                    // becomes 10 and is written with index 133.
                    if (App.SharedConnectedDevice.SetupTableData.FlatShiftDelay < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin / 2))
                    {
                        App.SharedConnectedDevice.SetupTableData.FlatShiftDelay = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin / 2);
                        limitsList.Add("Flat shift delay minimum");
                        threePartWriteDeviceCallback(230, 133, (byte)App.SharedConnectedDevice.SetupTableData.FlatShiftDelay);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FlatShiftDelay > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMax / 2))
                    {
                        App.SharedConnectedDevice.SetupTableData.FlatShiftDelay = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMax / 2);
                        limitsList.Add("Flat shift delay maximum");
                        threePartWriteDeviceCallback(230, 133, (byte)App.SharedConnectedDevice.SetupTableData.FlatShiftDelay);
                    }
                }

                // The fuel sensor value is stored at ten times the scale of its limits. The stored
                // value is converted to double and divided by 10, so tenths are kept in the
                // comparison.
                if (App.SharedConnectedDevice.LimitTableData.FuelSensorValueMin != App.SharedConnectedDevice.LimitTableData.FuelSensorValueMax || ((App.SharedConnectedDevice.LimitTableData.FuelSensorValueMin == App.SharedConnectedDevice.LimitTableData.FuelSensorValueMax) && App.SharedConnectedDevice.LimitTableData.FuelSensorValueMin != 255))
                {
                    // Example: with a minimum of 1.5, a stored 12 compares as 1.2, which is below
                    // the minimum, so the field becomes 15.
                    if (Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelSensorValue ) / 10 < App.SharedConnectedDevice.LimitTableData.FuelSensorValueMin)
                    {
                        // The bound is multiplied by 10 and converted to an integer, so the field
                        // stays at ten times the scale of the limits. It is written with index 89.
                        App.SharedConnectedDevice.SetupTableData.FuelSensorValue = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelSensorValueMin * 10);
                        limitsList.Add("Fuel sensor minimum");
                        threePartWriteDeviceCallback(230, 89, (byte)App.SharedConnectedDevice.SetupTableData.FuelSensorValue);
                    }
                    else if (Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelSensorValue) / 10 > App.SharedConnectedDevice.LimitTableData.FuelSensorValueMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelSensorValue = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelSensorValueMax * 10);
                        limitsList.Add("Fuel sensor maximum");
                        threePartWriteDeviceCallback(230, 89, (byte)App.SharedConnectedDevice.SetupTableData.FuelSensorValue);
                    }
                }

                // Fuel control sensitivity check: unscaled, index 91.
                if (App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMin != App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMax || ((App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMin == App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMax) && App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.FuelControlSensitivity < App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelControlSensitivity = (short)App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMin;
                        limitsList.Add("Fuel control sensitivity minimum");
                        threePartWriteDeviceCallback(230, 91, (byte)App.SharedConnectedDevice.SetupTableData.FuelControlSensitivity);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelControlSensitivity > App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelControlSensitivity = (short)App.SharedConnectedDevice.LimitTableData.FuelControlSensitivityMax;
                        limitsList.Add("Fuel control sensitivity maximum");
                        threePartWriteDeviceCallback(230, 91, (byte)App.SharedConnectedDevice.SetupTableData.FuelControlSensitivity);
                    }
                }

                // The fuel safety pressure is stored at ten times the scale of its limits. The
                // bounds are multiplied by 10 in the comparison without any conversion.
                if (App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMin != App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMax || ((App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMin == App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMax) && App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMin != 255))
                {
                    // Example: with limits 2/8, the stored range is 20 to 80. A stored 90 is
                    // lowered to 80 and written with index 99.
                    if (App.SharedConnectedDevice.SetupTableData.FuelSafetyPressure < App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMin * 10)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelSafetyPressure = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMin * 10);
                        limitsList.Add("Fuel safety pressure minimum");
                        threePartWriteDeviceCallback(230, 99, (byte)App.SharedConnectedDevice.SetupTableData.FuelSafetyPressure);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelSafetyPressure > App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMax * 10)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelSafetyPressure = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.FuelSafetyPressureMax * 10);
                        limitsList.Add("Fuel safety pressure maximum");
                        threePartWriteDeviceCallback(230, 99, (byte)App.SharedConnectedDevice.SetupTableData.FuelSafetyPressure);
                    }
                }

                // Fuel pump low limit check: unscaled, index 118.
                if (App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMin != App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMax || ((App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMin == App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMax) && App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.FuelPumpLowLimit < App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelPumpLowLimit = (short)App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMin;
                        limitsList.Add("Fuel pump low minimum");
                        threePartWriteDeviceCallback(230, 118, (byte)App.SharedConnectedDevice.SetupTableData.FuelPumpLowLimit);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelPumpLowLimit > App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelPumpLowLimit = (short)App.SharedConnectedDevice.LimitTableData.FuelPumpLowLimitMax;
                        limitsList.Add("Fuel pump low maximum");
                        threePartWriteDeviceCallback(230, 118, (byte)App.SharedConnectedDevice.SetupTableData.FuelPumpLowLimit);
                    }
                }

                // Fuel pump high limit check: unscaled, index 119. It does not compare against the
                // low limit checked just above.
                if (App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMin != App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMax || ((App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMin == App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMax) && App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.FuelPumpHighLimit < App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelPumpHighLimit = (short)App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMin;
                        limitsList.Add("Fuel pump high minimum");
                        threePartWriteDeviceCallback(230, 119, (byte)App.SharedConnectedDevice.SetupTableData.FuelPumpHighLimit);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.FuelPumpHighLimit > App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.FuelPumpHighLimit = (short)App.SharedConnectedDevice.LimitTableData.FuelPumpHighLimitMax;
                        limitsList.Add("Fuel pump high maximum");
                        threePartWriteDeviceCallback(230, 119, (byte)App.SharedConnectedDevice.SetupTableData.FuelPumpHighLimit);
                    }
                }

                // Lambda target volts check: unscaled, index 10.
                if (App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMin != App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMax || ((App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMin == App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMax) && App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts < App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts = (short)App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMin;
                        limitsList.Add("Lambda target volts minimum");
                        threePartWriteDeviceCallback(230, 10, (byte)App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts > App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts = (short)App.SharedConnectedDevice.LimitTableData.LambdaTargetVoltsMax;
                        limitsList.Add("Lambda target volts maximum");
                        threePartWriteDeviceCallback(230, 10, (byte)App.SharedConnectedDevice.SetupTableData.LambdaTargetVolts);
                    }
                }

                // Lambda start-up delay seconds check: unscaled, index 70.
                if (App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMin != App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMax || ((App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMin == App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMax) && App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds < App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds = (short)App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMin;
                        limitsList.Add("Lambda startup delay seconds minimum");
                        threePartWriteDeviceCallback(230, 70, (byte)App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds > App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds = (short)App.SharedConnectedDevice.LimitTableData.LambdaStartUpDelaySecondsMax;
                        limitsList.Add("Lambda startup delay seconds maximum");
                        threePartWriteDeviceCallback(230, 70, (byte)App.SharedConnectedDevice.SetupTableData.LambdaStartUpDelaySeconds);
                    }
                }

                // Lambda control percentage check: unscaled, index 11.
                if (App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMin != App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMax || ((App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMin == App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMax) && App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage < App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage = (short)App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMin;
                        limitsList.Add("Lambda control percentage minimum");
                        threePartWriteDeviceCallback(230, 11, (byte)App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage > App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage = (short)App.SharedConnectedDevice.LimitTableData.LambdaControlPercentageMax;
                        limitsList.Add("Lambda control percentage maximum");
                        threePartWriteDeviceCallback(230, 11, (byte)App.SharedConnectedDevice.SetupTableData.LambdaControlPercentage);
                    }
                }

                // Lambda number of samples check: unscaled, index 12.
                if (App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMin != App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMax || ((App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMin == App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMax) && App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples < App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples = (short)App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMin;
                        limitsList.Add("Lambda no of samples minimum");
                        threePartWriteDeviceCallback(230, 12, (byte)App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples > App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples = (short)App.SharedConnectedDevice.LimitTableData.LambdaNumberOfSamplesMax;
                        limitsList.Add("Lambda no of samples maximum");
                        threePartWriteDeviceCallback(230, 12, (byte)App.SharedConnectedDevice.SetupTableData.LambdaNumberOfSamples);
                    }
                }

                // The lambda low RPM limit is stored in hundreds of RPM.
                if (App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMin != App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMax || ((App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMin == App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMax) && App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMin != 255))
                {
                    // Example: with limits 1000/4000, the stored range is 10 to 40. A stored 5
                    // becomes 10 and is written with index 18.
                    if (App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit < App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMin / 100)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMin / 100);
                        limitsList.Add("Low RPM limit minimum");
                        threePartWriteDeviceCallback(230, 18, (byte)App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LambdaLowRPMLimitMax / 100);
                        limitsList.Add("Low RPM limit maximum");
                        threePartWriteDeviceCallback(230, 18, (byte)App.SharedConnectedDevice.SetupTableData.LambdaLowRPMLimit);
                    }
                }

                // The lambda high RPM limit is stored in hundreds of RPM. It is not compared
                // against the low RPM limit above.
                if (App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMin != App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMax || ((App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMin == App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMax) && App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMin != 255))
                {
                    // Example: with limits 3000/9000, a stored 95 is above 90, so it is lowered to
                    // 90 and written with index 106.
                    if (App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit < App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMin / 100)
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMin / 100);
                        limitsList.Add("High RPM limit minimum");
                        threePartWriteDeviceCallback(230, 106, (byte)App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LambdaRPMHighLimitMax / 100);
                        limitsList.Add("High RPM limit maximum");
                        threePartWriteDeviceCallback(230, 106, (byte)App.SharedConnectedDevice.SetupTableData.LambdaRPMHighLimit);
                    }
                }

                // The lambda high load limit needs an active limit pair and also a fuel pressure
                // mode of exactly 3.
                if (App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin != App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax || ((App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin == App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax) && App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin != 255))
                {
                    // This reads the fuel pressure mode after its own clamp near the start of the
                    // method. Any other mode leaves the high load limit unchecked and unwritten,
                    // even if it is out of range.
                    if (App.SharedConnectedDevice.SetupTableData.FuelPressureMode == 3)
                    {
                        // Example: with the mode at 3, limits 50/100 and a stored 40, the value
                        // becomes 50 and is written with index 19.
                        if (App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit < App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin)
                        {
                            App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit = (short)App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMin;
                            limitsList.Add("High load limit minimum");
                            threePartWriteDeviceCallback(230, 19, (byte)App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit);
                        }
                        else if (App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit > App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax)
                        {
                            App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit = (short)App.SharedConnectedDevice.LimitTableData.LambdaHighLoadLimitMax;
                            limitsList.Add("High load limit maximum");
                            threePartWriteDeviceCallback(230, 19, (byte)App.SharedConnectedDevice.SetupTableData.LambdaHighLoadLimit);
                        }
                    }
                }

				// The normal RPM limit is stored in hundreds of RPM.
				if(App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMin != App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMax || ((App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMin == App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMax) && App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMin != 255))
				{
					// Example: with limits 5000/12000, the stored range is 50 to 120. A stored 130
					// is lowered to 120 and written with index 84.
					if(App.SharedConnectedDevice.SetupTableData.NormalRPMLimit < App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMin/100)
					{
						App.SharedConnectedDevice.SetupTableData.NormalRPMLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMin/100);
						limitsList.Add("Normal rpm limit minimum");
                        threePartWriteDeviceCallback(230, 84, (byte)App.SharedConnectedDevice.SetupTableData.NormalRPMLimit);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.NormalRPMLimit > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMax / 100))
					{
						App.SharedConnectedDevice.SetupTableData.NormalRPMLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.NormalRPMLimitMax / 100);
						limitsList.Add("Normal rpm limit maximum");
                        threePartWriteDeviceCallback(230, 84, (byte)App.SharedConnectedDevice.SetupTableData.NormalRPMLimit);
                    }
                }

                // Limiter type check: unscaled, index 77.
                if (App.SharedConnectedDevice.LimitTableData.LimiterTypeMin != App.SharedConnectedDevice.LimitTableData.LimiterTypeMax || ((App.SharedConnectedDevice.LimitTableData.LimiterTypeMin == App.SharedConnectedDevice.LimitTableData.LimiterTypeMax) && App.SharedConnectedDevice.LimitTableData.LimiterTypeMin != 255))
                {
                    if (App.SharedConnectedDevice.SetupTableData.LimiterType < App.SharedConnectedDevice.LimitTableData.LimiterTypeMin)
                    {
                        App.SharedConnectedDevice.SetupTableData.LimiterType = (short)App.SharedConnectedDevice.LimitTableData.LimiterTypeMin;
                        limitsList.Add("Limiter type minimum");
                        threePartWriteDeviceCallback(230, 77, (byte)App.SharedConnectedDevice.SetupTableData.LimiterType);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LimiterType > App.SharedConnectedDevice.LimitTableData.LimiterTypeMax)
                    {
                        App.SharedConnectedDevice.SetupTableData.LimiterType = (short)App.SharedConnectedDevice.LimitTableData.LimiterTypeMax;
                        limitsList.Add("Limiter type maximum");
                        threePartWriteDeviceCallback(230, 77, (byte)App.SharedConnectedDevice.SetupTableData.LimiterType);
                    }
                }

                // The RPM limit for low water temperature is stored in hundreds of RPM. Its alert
                // label names a temperature threshold that this code does not use.
                if (App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMin != App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMax || ((App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMin == App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMax) && App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMin != 255))
                {
                    // Example: with limits 2000/5000, a stored 10 becomes 20 and is written with
                    // index 157.
                    if (App.SharedConnectedDevice.SetupTableData.LowWaterTempRPMLimit < App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMin / 100)
                    {
                        App.SharedConnectedDevice.SetupTableData.LowWaterTempRPMLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMin / 100);
                        limitsList.Add("RPM limit less than 60 degrees minimum");
                        threePartWriteDeviceCallback(230, 157, (byte)App.SharedConnectedDevice.SetupTableData.LowWaterTempRPMLimit);
                    }
                    else if (App.SharedConnectedDevice.SetupTableData.LowWaterTempRPMLimit > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMax / 100))
                    {
                        App.SharedConnectedDevice.SetupTableData.LowWaterTempRPMLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.LowWaterTempRPMLimitMax / 100);
                        limitsList.Add("RPM limit less than 60 degrees maximum");
                        threePartWriteDeviceCallback(230, 157, (byte)App.SharedConnectedDevice.SetupTableData.LowWaterTempRPMLimit);
                    }
                }

				// The high temperature limit is stored with an offset of 40 above the scale of its
				// limits. The offset is subtracted before comparing.
				if(App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMin != App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMax || ((App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMin == App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMax) && App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMin != 255))
				{
					// Example: with limits 80/120 and a stored 100, the compared value is 60,
					// which is below 80, so the field becomes 80 + 40 = 120.
					if(App.SharedConnectedDevice.SetupTableData.HighTemperatureLimit-40 < App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMin)
					{
						// The short cast applies to the limit before 40 is added, and the sum is
						// stored in offset form. It is written with index 69.
						App.SharedConnectedDevice.SetupTableData.HighTemperatureLimit = (short)App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMin + 40;
						limitsList.Add("High temperature limit minimum");
                        threePartWriteDeviceCallback(230, 69, (byte)App.SharedConnectedDevice.SetupTableData.HighTemperatureLimit);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.HighTemperatureLimit -40> App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMax)
					{
						App.SharedConnectedDevice.SetupTableData.HighTemperatureLimit = (short)App.SharedConnectedDevice.LimitTableData.HighTemperatureLimitMax + 40;
						limitsList.Add("High temperature limit maximum");
                        threePartWriteDeviceCallback(230, 69, (byte)App.SharedConnectedDevice.SetupTableData.HighTemperatureLimit);
                    }
                }

				// The RPM limit for high temperature is stored in hundreds of RPM.
				if(App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMin != App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMax || ((App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMin == App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMax) && App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMin != 255))
				{
					// Example: with limits 2000/6000, a stored 15 becomes 20 and is written with
					// index 87.
					if(App.SharedConnectedDevice.SetupTableData.HighTemperatureRPMLimit < App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMin/100)
					{
						App.SharedConnectedDevice.SetupTableData.HighTemperatureRPMLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMin/100);
						limitsList.Add("High temperature rpm minimum");
                        threePartWriteDeviceCallback(230, 87, (byte)App.SharedConnectedDevice.SetupTableData.HighTemperatureRPMLimit);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.HighTemperatureRPMLimit > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMax / 100))
					{
						App.SharedConnectedDevice.SetupTableData.HighTemperatureRPMLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.HighTemperatureRPMLimitMax / 100);
						limitsList.Add("High temperature rpm maximum");
                        threePartWriteDeviceCallback(230, 87, (byte)App.SharedConnectedDevice.SetupTableData.HighTemperatureRPMLimit);
                    }
                }

				// The manifold pressure limit is stored at ten times the scale of its limits.
				// Convert.ToInt32 is applied to the scaled bound in the comparisons.
				if(App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMin != App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMax || ((App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMin == App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMax) && App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMin != 255))
				{
					// Example: with limits 1/3, the stored range is 10 to 30. A stored 35 is
					// lowered to 30 and written with index 68.
					if(App.SharedConnectedDevice.SetupTableData.ManifoldPressureLimit < Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMin*10))
					{
						App.SharedConnectedDevice.SetupTableData.ManifoldPressureLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMin * 10);
						limitsList.Add("Manifold pressure limit minimum");
                        threePartWriteDeviceCallback(230, 68, (byte)App.SharedConnectedDevice.SetupTableData.ManifoldPressureLimit);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.ManifoldPressureLimit > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMax*10))
					{
						App.SharedConnectedDevice.SetupTableData.ManifoldPressureLimit = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.ManifoldPressureLimitMax * 10);
						limitsList.Add("Manifold pressure limit maximum");
                        threePartWriteDeviceCallback(230, 68, (byte)App.SharedConnectedDevice.SetupTableData.ManifoldPressureLimit);
                    }
                }

				// The high RPM for cam 1 is stored in hundreds of RPM, like the other VVTI RPM
				// points below.
				if(App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMin != App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMax || ((App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMin == App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMax) && App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMin != 255))
				{
					// Example: with limits 4000/9000, a stored 30 becomes 40 and is written with
					// index 124.
					if(App.SharedConnectedDevice.SetupTableData.VVTICam1RPMHigh < App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMin/100)
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam1RPMHigh = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMin/100);
						limitsList.Add("VVTI - cam 1 RPM high minimum");
                        threePartWriteDeviceCallback(230, 124, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam1RPMHigh);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTICam1RPMHigh > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMax/100))
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam1RPMHigh = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam1RPMHighMax/100);
						limitsList.Add("VVTI - cam 1 RPM high maximum");
                        threePartWriteDeviceCallback(230, 124, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam1RPMHigh);
                    }
                }

				// The low RPM for cam 1 is stored in hundreds of RPM. It is not compared against
				// the high RPM just above.
				if(App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMin != App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMax || ((App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMin == App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMax) && App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMin != 255))
				{
					// Example: with limits 1000/5000, a stored 60 is above 50, so it is lowered to
					// 50 and written with index 125.
					if(App.SharedConnectedDevice.SetupTableData.VVTICam1RPMLow < App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMin/100)
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam1RPMLow = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMin/100);
						limitsList.Add("VVTI - cam 1 RPM low minimum");
                        threePartWriteDeviceCallback(230, 125, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam1RPMLow);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTICam1RPMLow > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMax/100))
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam1RPMLow = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam1RPMLowMax/100);
						limitsList.Add("VVTI - cam 1 RPM low maximum");
                        threePartWriteDeviceCallback(230, 125, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam1RPMLow);
                    }
                }

				// The TPS point for cam 1 is compared unscaled, with index 126.
				if(App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMin != App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMax || ((App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMin == App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMax) && App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMin != 255))
				{
					if(App.SharedConnectedDevice.SetupTableData.VVTICam1TPS < App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMin)
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam1TPS = (short)App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMin;
						limitsList.Add("VVTI - cam 1 TPS minimum");
                        threePartWriteDeviceCallback(230, 126, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam1TPS);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTICam1TPS > App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMax)
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam1TPS = (short)App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMax;
						limitsList.Add("VVTI - cam 1 TPS maximum");
                        threePartWriteDeviceCallback(230, 126, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam1TPS);
                    }
                }

				// The high RPM for cam 2 is stored in hundreds of RPM, with index 127.
				if(App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMin != App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMax || ((App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMin == App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMax) && App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMin != 255))
				{
					// Example: with limits 4000/9000, a stored 95 is lowered to 90.
					if(App.SharedConnectedDevice.SetupTableData.VVTICam2RPMHigh < App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMin/100)
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam2RPMHigh = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMin/100);
						limitsList.Add("VVTI - cam 2 RPM high minimum");
                        threePartWriteDeviceCallback(230, 127, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam2RPMHigh);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTICam2RPMHigh > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMax/100))
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam2RPMHigh = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam2RPMHighMax/100);
						limitsList.Add("VVTI - cam 2 RPM high maximum");
                        threePartWriteDeviceCallback(230, 127, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam2RPMHigh);
                    }
                }

				// The low RPM for cam 2 is stored in hundreds of RPM, with index 128.
				if(App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMin != App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMax || ((App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMin == App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMax) && App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMin != 255))
				{
					if(App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow < App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMin/100)
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMin/100);
						limitsList.Add("VVTI - cam 2 RPM low minimum");
                        threePartWriteDeviceCallback(230, 128, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMax/100))
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTICam2RPMLowMax/100);
						limitsList.Add("VVTI - cam 2 RPM low maximum");
                        threePartWriteDeviceCallback(230, 128, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam2RPMLow);
                    }
                }

				// The TPS point for cam 2 is compared unscaled, with index 129.
				if(App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMin != App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMax || ((App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMin == App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMax) && App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMin != 255))
				{
					if(App.SharedConnectedDevice.SetupTableData.VVTICam2TPS < App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMin)
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam2TPS = (short)App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMin;
						limitsList.Add("VVTI - cam 2 TPS minimum");
                        threePartWriteDeviceCallback(230, 129, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam2TPS);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTICam2TPS > App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMax)
					{
						App.SharedConnectedDevice.SetupTableData.VVTICam2TPS = (short)App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMax;
						limitsList.Add("VVTI - cam 2 TPS maximum");
                        threePartWriteDeviceCallback(230, 129, (byte)App.SharedConnectedDevice.SetupTableData.VVTICam2TPS);
                    }
                }

				// The high RPM for the intake is stored in hundreds of RPM, with index 130.
				if(App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMin != App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMax || ((App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMin == App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMax) && App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMin != 255))
				{
					if(App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMHigh < App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMin/100)
					{
						App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMHigh = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMin/100);
						limitsList.Add("VVTI - intake RPM high minimum");
                        threePartWriteDeviceCallback(230, 130, (byte)App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMHigh);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMHigh > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMax/100))
					{
						App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMHigh = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMHighMax/100);
						limitsList.Add("VVTI - intake RPM high maximum");
                        threePartWriteDeviceCallback(230, 130, (byte)App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMHigh);
                    }
                }

				// The low RPM for the intake is stored in hundreds of RPM, with index 131.
				if(App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMin != App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMax || ((App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMin == App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMax) && App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMin != 255))
				{
					// Example: with limits 1000/5000, a stored 8 becomes 10 before being written.
					if(App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMLow < App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMin/100)
					{
						App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMLow = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMin/100);
						limitsList.Add("VVTI - intake RPM low minimum");
                        threePartWriteDeviceCallback(230, 131, (byte)App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMLow);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMLow > Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMax/100))
					{
						App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMLow = Convert.ToInt32(App.SharedConnectedDevice.LimitTableData.VVTIIntakeRPMLowMax/100);
						limitsList.Add("VVTI - intake RPM low maximum");
                        threePartWriteDeviceCallback(230, 131, (byte)App.SharedConnectedDevice.SetupTableData.VVTIIntakeRPMLow);
                    }
                }

				// The TPS point for the intake is compared unscaled, with index 132. It is the
				// last clamp before the alert is assembled.
				if(App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMin != App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMax || ((App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMin == App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMax) && App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMin != 255))
				{
					if(App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS < App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMin)
					{
						App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS = (short)App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMin;
						limitsList.Add("VVTI - intake TPS minimum");
                        threePartWriteDeviceCallback(230, 132, (byte)App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS);
                    }
					else if(App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS > App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMax)
					{
						App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS = (short)App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMax;
						limitsList.Add("VVTI - intake TPS maximum");
                        threePartWriteDeviceCallback(230, 132, (byte)App.SharedConnectedDevice.SetupTableData.VVTIIntakeTPS);
                    }
                }

				// The alert is built only when at least one correction was made and the socket for
				// the active transport exists: the Bluetooth socket when IsBluetooth is set,
				// otherwise the Wi-Fi socket. The writes above happen whether or not this
				// condition holds.
				if (((App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.btSocket != null) || (!App.SharedConnectedDevice.IsBluetooth && App.SharedConnectedDevice.wifiSocket != null)) && limitsList != null && limitsList.Count > 0)
                {
                    // The header ends with two newlines, so a blank line separates it from the
                    // numbered entries.
                    limitsMessage = "The following limits was detected on the device: " + System.Environment.NewLine + System.Environment.NewLine;
                    // Numbering starts at 1 and follows the order in which corrections were added
                    // to the list.
                    int i = 1;
                    foreach (String str in limitsList)
                    {
                        // Each entry is appended as "n. label" on its own line. Example: two
                        // corrections give "1. MAP sensor minimum" and then "2. Gear teeth
                        // maximum".
                        limitsMessage += i.ToString() + ". " + str + System.Environment.NewLine;
                        i++;
                    }
                    // A blank line separates the entries from the closing sentence.
                    limitsMessage += System.Environment.NewLine + "Corresponding values has been set.";
					// The alert is queued onto the main thread and this method returns without
					// waiting for it. The task returned by DisplayAlert is not awaited.
					MainThread.BeginInvokeOnMainThread(() =>
					{
						// This captures the finished message text. Nothing assigns limitsMessage
						// after this point, so the queued alert shows exactly what was built
						// above.
						DisplayAlert("Limits Alert", limitsMessage, "OK");
					});
				}

            }
            catch (Exception ex)
            {

                // Reports the exception to App Center as a handled error. Checks after the failing
                // one did not run, and earlier writes stay in effect.
                Crashes.TrackError(ex);
                // The error alert is shown from inside the catch itself and is not queued to the
                // main thread, unlike the limits alert.
                DisplayAlert("Error", "An error occured checking the limits!", "OK");
            }
        }

    }
}
