/*
 * Turns 15-byte real-time packets from the connected unit into view-model readings, chart cursor
 * overlays and entries in an error list, and also loads map files from disk and re-reads the
 * device tables. ProcessRealTimeData either stores the raw packet in the log or scales each byte
 * into a vm field. It then turns a changed status byte into a RealTimeError, which addErrorCode
 * puts at the front of a capped list. Some status codes call ReloadDevice, open a confirmation
 * prompt, or set BreakOutOfConnectionLoop. ReloadDevice and openFile_Tapped both set
 * PauseDeviceConnectionThread before they touch the tables on App.SharedConnectedDevice, and UI
 * work from these paths is posted to the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MyApp.Helpers;
using MyApp.Models;
using MyApp.Services;
using MyApp.ViewModels;
using MyApp.Views.Sensors;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Xamarin.Forms.Image;

namespace MyApp.Views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Packet layout as read here: byte 0 is RPM, 1 is the MAP sensor, 2 is TPS, 3 is lambda, 4
        /// is water temperature, 5 is air temperature, 6 is POT, 7 is battery, 8 is the injector, 9
        /// is the status/error code, 10 is altitude, 11 is fuel pressure and 12 is timing. Bytes 13
        /// and 14 are not read by this method. It returns nothing, and its results are left only in
        /// vm and in LastErrorCode.
        /// </summary>
        public void ProcessRealTimeData(byte[] data)
        {
            // Any exception, for example from a null SetupTableData or LimitTableData, is reported
            // to App Center and swallowed. Any vm fields assigned before the throw keep their new
            // values.
            try
            {
                // A packet of any other length is dropped whole, status byte included, so it has
                // no effect on vm or LastErrorCode.
                if (data != null && data.Length == 15)
                {
                    // While logging is on and the data logger page is active, the raw packet is
                    // only appended to the log. The displayed readings and overlays stay frozen,
                    // but the status-byte handling below still runs.
                    if (vm.LogRealtimeData && activeRealTimePage == "DataLoggerPage")
                    {
                        // The log list is created lazily, on the first logged packet.
                        if (vm.LoggedData == null)
                            vm.LoggedData = new List<DataLogEntry>();

                        vm.LoggedData.Add(new DataLogEntry(data));
                    }
                    else
                    {
                        // RPM keeps the raw byte value (0–255). Only the injector duty formula
                        // below multiplies it by 100.
                        vm.RPM = Convert.ToInt32(data[0]);
                        // Dividing by 2.55 rescales 0–255 to 0–100. For example, a byte of 128
                        // gives 128 / 2.55 = 50.196, which rounds to 50, and the progress bar then
                        // becomes 50 / 100 = 0.5.
                        vm.TPS = Convert.ToInt32(Math.Round(Convert.ToDouble(data[2]) / 2.55));
                        vm.TPSRaw = data[2];
                        // Each progress bar value is its reading divided by the reading's full
                        // scale, so it falls in 0–1, and it is rounded to one decimal place.
                        vm.TPSProgressBar = Math.Round(vm.TPS / 100m, 1);
                        vm.MapSensorRaw = data[1];
                        // Lambda is shown as the raw byte, so its bar reaches 1.0 at a value of
                        // 100. Any byte above 100 gives a bar value above 1.
                        vm.Lambda = data[3];
                        vm.LambdaProgressBar = Math.Round(vm.Lambda / 100m, 1);
                        // The temperatures subtract 40 from the byte and are capped at 140, so the
                        // range is -40 to 140. For example, a byte of 100 gives 60, and a byte of
                        // 200 gives 160, which is capped to 140.
                        int waterTemp = data[4] - 40;
                        if (waterTemp > 140)
                        {
                            waterTemp = 140;
                        }

                        int airTemp = data[5] - 40;
                        if (airTemp > 140)
                        {
                            airTemp = 140;
                        }

                        // POT is scaled the same way as TPS: 255 maps to 100.
                        vm.POT = Convert.ToInt32(Math.Round(Convert.ToDouble(data[6]) / 2.55));
                        vm.POTProgressBar = Math.Round(vm.POT / 100m, 1);
                        // Battery volts are in tenths: a byte of 125 gives 12.5.
                        vm.BatteryVolts = Convert.ToDouble(Math.Round(Convert.ToDouble(data[7]) / 10d, 1));
                        // Injector is the byte in tenths, so a byte of 35 gives 3.5. Its progress
                        // bar divides by 10, so the bar reaches 1.0 at a byte of 100.
                        vm.Injector = Math.Round(Convert.ToDouble(Convert.ToDouble(data[8]) / 10d), 2);
                        vm.InjectorProgressBar = Math.Round(Convert.ToDecimal(vm.Injector) / 10m, 1);
                        // Timing is copied as the raw byte, with no scaling and no progress bar.
                        vm.Timing = Convert.ToInt32(data[12]);

                        // split-functioning
                        if (App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMin == 255 && App.SharedConnectedDevice.LimitTableData.TwoStrokeEngineMax == 255)
                            vm.InjectorDuty = Math.Round((vm.Injector * (vm.RPM * 100)) / 1200, 1);
                        else
                        {
                            // When both two-stroke limit values are 255, the 1200 divisor is used
                            // whatever the setup says. Otherwise the setup's TwoStrokeEngine flag
                            // picks 600 or 1200.
                            if (App.SharedConnectedDevice.SetupTableData.TwoStrokeEngine)
                            {
                                // Worked example: with Injector 3.5 and an RPM byte of 40, the
                                // duty is 3.5 × 4000 / 600 = 23.3 on this path, or 3.5 × 4000 /
                                // 1200 = 11.7 on the others. The duty bar is then that value
                                // divided by 100.
                                vm.InjectorDuty = Math.Round((vm.Injector * (vm.RPM * 100)) / 600, 1);
                            }
                            else
                            {
                                vm.InjectorDuty = Math.Round((vm.Injector * (vm.RPM * 100)) / 1200, 1);
                            }
                        }
                        // split-functioning

                        vm.InjectorDutyProgressBar = Math.Round(Convert.ToDecimal(vm.InjectorDuty) / 100m, 1);

                        // MAP is the byte's fraction of 255 times MapScale / 10. For example, a
                        // byte of 128 with MapScale 2500 gives 0.50196 × 250 = 125.49. The bar
                        // divides by the same 250, giving 0.5, so it does not depend on MapScale.
                        // A MapScale of 0 would make the decimal division throw, and the catch
                        // would then swallow it.
                        vm.MapSensor = Convert.ToDouble(Math.Round((Convert.ToDouble(data[1]) / 255) * (Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.MapScale) / 10), 2));
                        vm.MapSensorProgressBar = Math.Round(Convert.ToDecimal(vm.MapSensor) / (Convert.ToDecimal(App.SharedConnectedDevice.SetupTableData.MapScale) / 10m), 1);
                        vm.WaterTemperature = waterTemp;
                        vm.AirTemperature = airTemp;
                        // Altitude is the byte divided by 231.81 and rounded to two places: a byte
                        // of 255 gives 1.10.
                        vm.Altitude = Math.Round(Convert.ToDouble(data[10]) / 231.81, 2);
                        // Fuel pressure uses the same fraction-of-255 scaling as MAP, with
                        // FuelSensorValue / 10 as the full-scale value.
                        vm.FuelPressure = Convert.ToDouble(Math.Round(Convert.ToDouble(Convert.ToDouble(data[11]) / 255 * (Convert.ToDouble(App.SharedConnectedDevice.SetupTableData.FuelSensorValue) / 10)), 1));


                        #region "Realtime Overlays"

                        // Overlays are only built when the active page name contains "Graph". Any
                        // page name not listed in the switch gets no overlay update.
                        if (activeRealTimePage.Contains("Graph"))
                        {
                            // Each case keeps a two-point list at the current reading's X, one
                            // point at Y −101 and one at Y +101, which forms a vertical cursor
                            // line on the chart. A new list is assigned only when the list is
                            // missing, empty, or its first X differs from the reading, so a packet
                            // with an unchanged reading does not replace the list. Pages that
                            // share a list (RPM, MAP, water temperature) overwrite the same vm
                            // property.
                            switch (activeRealTimePage)
                            {
                                case "DynamicTimingGraph":
                                    {
                                        // Uses the raw RPM byte as X, so the cursor is placed in
                                        // units of the byte, not units of RPM × 100.
                                        if (vm.RPMRealtimeOverlayList == null || vm.RPMRealtimeOverlayList.Count <= 0 || vm.RPMRealtimeOverlayList[0].X != vm.RPM)
                                        {
                                            vm.RPMRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.RPM, 0 - 101),
                                                new ChartDataPoint(vm.RPM, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "CruiseTimingGraph":
                                    {
                                        // MAP-based pages put the cursor at the scaled MapSensor
                                        // value, not at the raw byte.
                                        if (vm.MAPRealtimeOverlayList == null || vm.MAPRealtimeOverlayList.Count <= 0 || vm.MAPRealtimeOverlayList[0].X != vm.MapSensor)
                                        {
                                            vm.MAPRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.MapSensor, 0 - 101),
                                                new ChartDataPoint(vm.MapSensor, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "FuelLoadGraph":
                                    {
                                        if (vm.MAPRealtimeOverlayList == null || vm.MAPRealtimeOverlayList.Count <= 0 || vm.MAPRealtimeOverlayList[0].X != vm.MapSensor)
                                        {
                                            vm.MAPRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.MapSensor, 0 - 101),
                                                new ChartDataPoint(vm.MapSensor, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "FuelGraph":
                                    {
                                        if (vm.RPMRealtimeOverlayList == null || vm.RPMRealtimeOverlayList.Count <= 0 || vm.RPMRealtimeOverlayList[0].X != vm.RPM)
                                        {
                                            vm.RPMRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.RPM, 0 - 101),
                                                new ChartDataPoint(vm.RPM, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "TPSGraph":
                                    {
                                        if (vm.TPSRealtimeOverlayList == null || vm.TPSRealtimeOverlayList.Count <= 0 || vm.TPSRealtimeOverlayList[0].X != vm.TPS)
                                        {
                                            vm.TPSRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.TPS, 0 - 101),
                                                new ChartDataPoint(vm.TPS, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                // Unlike the other cases, this cursor's top point is at Y 51
                                // instead of 101.
                                case "LambdaTargetVoltsManPresGraph":
                                    {
                                        // Because this compares only the first point's X, a MAP
                                        // list that another page left in the same place is kept
                                        // with its ±101 height. A new list, with the 51 top point,
                                        // is built only after X changes.
                                        if (vm.MAPRealtimeOverlayList == null || vm.MAPRealtimeOverlayList.Count <= 0 || vm.MAPRealtimeOverlayList[0].X != vm.MapSensor)
                                        {
                                            vm.MAPRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.MapSensor, 0 - 101),
                                                new ChartDataPoint(vm.MapSensor, 50 + 1)
                                            };
                                        }
                                    }
                                    break;
                                case "LambdaTargetVoltsRPMPresGraph":
                                    {
                                        if (vm.RPMRealtimeOverlayList == null || vm.RPMRealtimeOverlayList.Count <= 0 || vm.RPMRealtimeOverlayList[0].X != vm.RPM)
                                        {
                                            vm.RPMRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.RPM, 0 - 101),
                                                new ChartDataPoint(vm.RPM, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "AirTemperatureGraph":
                                    {
                                        // Air and water temperature cursors use the clamped
                                        // values, so any reading above 140 puts the cursor at 140.
                                        if (vm.AirTempRealtimeOverlayList == null || vm.AirTempRealtimeOverlayList.Count <= 0 || vm.AirTempRealtimeOverlayList[0].X != vm.AirTemperature)
                                        {
                                            vm.AirTempRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.AirTemperature, 0 - 101),
                                                new ChartDataPoint(vm.AirTemperature, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "WaterTemperatureGraph":
                                    {
                                        if (vm.WaterTempRealtimeOverlayList == null || vm.WaterTempRealtimeOverlayList.Count <= 0 || vm.WaterTempRealtimeOverlayList[0].X != vm.WaterTemperature)
                                        {
                                            vm.WaterTempRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.WaterTemperature, 0 - 101),
                                                new ChartDataPoint(vm.WaterTemperature, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "WaterTemperatureCompensationGraph":
                                    {
                                        if (vm.WaterTempRealtimeOverlayList == null || vm.WaterTempRealtimeOverlayList.Count <= 0 || vm.WaterTempRealtimeOverlayList[0].X != vm.WaterTemperature)
                                        {
                                            vm.WaterTempRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.WaterTemperature, 0 - 101),
                                                new ChartDataPoint(vm.WaterTemperature, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "ChargeVoltageGraph":
                                    {
                                        // BatteryVolts is compared as a double against the stored
                                        // X. Both come from the same rounded value, so an
                                        // unchanged byte keeps the existing list.
                                        if (vm.BatteryRealtimeOverlayList == null || vm.BatteryRealtimeOverlayList.Count <= 0 || vm.BatteryRealtimeOverlayList[0].X != vm.BatteryVolts)
                                        {
                                            vm.BatteryRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.BatteryVolts, 0 - 101),
                                                new ChartDataPoint(vm.BatteryVolts, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "FuelSetpointGraph":
                                    {
                                        if (vm.MAPRealtimeOverlayList == null || vm.MAPRealtimeOverlayList.Count <= 0 || vm.MAPRealtimeOverlayList[0].X != vm.MapSensor)
                                        {
                                            vm.MAPRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.MapSensor, 0 - 101),
                                                new ChartDataPoint(vm.MapSensor, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "FuelPressureGraph":
                                    {
                                        if (vm.FuelPressureRealtimeOverlayList == null || vm.FuelPressureRealtimeOverlayList.Count <= 0 || vm.FuelPressureRealtimeOverlayList[0].X != vm.FuelPressure)
                                        {
                                            vm.FuelPressureRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.FuelPressure, 0 - 101),
                                                new ChartDataPoint(vm.FuelPressure, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "InjectionDegreesGraph":
                                    {
                                        if (vm.RPMRealtimeOverlayList == null || vm.RPMRealtimeOverlayList.Count <= 0 || vm.RPMRealtimeOverlayList[0].X != vm.RPM)
                                        {
                                            vm.RPMRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.RPM, 0 - 101),
                                                new ChartDataPoint(vm.RPM, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                                case "TrailingDegreesGraph":
                                    {
                                        if (vm.RPMRealtimeOverlayList == null || vm.RPMRealtimeOverlayList.Count <= 0 || vm.RPMRealtimeOverlayList[0].X != vm.RPM)
                                        {
                                            vm.RPMRealtimeOverlayList = new List<ChartDataPoint>
                                            {
                                                new ChartDataPoint(vm.RPM, 0 - 101),
                                                new ChartDataPoint(vm.RPM, 0 + 101)
                                            };
                                        }
                                    }
                                    break;
                            }
                        }

                        #endregion

                        // The TPS sensor page is pushed the integer 0–100 TPS value directly, and
                        // only when that page object exists.
                        if (activeRealTimePage == "TPSSensorPage" && tpsSensorPage != null)
                        {
                            tpsSensorPage.updateTPSRealTimeValue(vm.TPS);
                        }
                    }

                    // The status byte is handled only when it differs from the previous packet's
                    // byte. A code that repeats across many packets therefore adds one entry, and
                    // it can be added again only after the byte changes.
                    if (Convert.ToInt32(data[9]) != LastErrorCode)
                    {
                        // A status of 0 creates no entry. It only resets LastErrorCode below,
                        // which lets the same code be reported again later.
                        if (Convert.ToInt32(data[9]) > 0)
                        {
                            var newError = new RealTimeError { Code = data[9] };
                            switch (Convert.ToInt32(data[9]))
                            {
                                // Each known code sets a severity and a fixed description. The
                                // severity later selects the icon.
                                case 1:
                                    newError.Type = RealTimeErrorType.Error;
                                    newError.Description = "Missing crank pulses"; break;
                                case 2:
                                    newError.Type = RealTimeErrorType.Error;
                                    newError.Description = "Too many crank pulses or spikes"; break;
                                case 3:
                                    newError.Type = RealTimeErrorType.Error;
                                    newError.Description = "Incorrect crank TDC slot"; break;
                                case 4:
                                    newError.Type = RealTimeErrorType.Error;
                                    newError.Description = "Missing TDC pulse"; break;
                                case 5:
                                    newError.Type = RealTimeErrorType.Error;
                                    newError.Description = "Missing home pulse"; break;
                                case 6:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Engine stopped. No pulses"; break;
                                case 7:
                                    newError.Type = RealTimeErrorType.Warning;
                                    newError.Description = "Fuel pressure safety cut-out"; break;
                                case 8:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Economy fuel cut-out"; break;
                                case 9:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "RPM limiter reached"; break;
                                case 10:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Max boost limiter reached"; break;
                                case 11:
                                    newError.Type = RealTimeErrorType.Warning;
                                    newError.Description = "Water hot/cold temperature limiter reached"; break;
                                case 12:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Launch limiter reached"; break;
                                case 13:
                                    newError.Type = RealTimeErrorType.Warning;
                                    newError.Description = "Lambda control limits reached"; break;
                                case 14:
                                    newError.Type = RealTimeErrorType.Warning;
                                    newError.Description = "Battery low voltage limit reached"; break;
                                // The device tables are read again synchronously on this thread,
                                // through ReloadDevice, before the error is added to the list.
                                case 15:
                                    {
                                        newError.Type = RealTimeErrorType.Warning;
                                        newError.Description = "Selection refreshed. Confirm driver placement";
                                        // This error code needs a map reload
                                        // reload map...
                                        ReloadDevice();
                                        // ...before showing the error in the error list.
                                    }
                                    break;
                                case 16:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Timing retarded"; break;
                                case 17:
                                    newError.Description = "Flood control injector cut-out"; break;
                                case 18:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Flat-shift activated"; break;
                                case 19:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Ignition power switched off"; break;
                                case 20:
                                    newError.Type = RealTimeErrorType.Warning;
                                    newError.Description = "Sponsor counter depleted"; break;
                                case 21:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Anti-Lag activated"; break;
                                case 22:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Hardware Class don't support this feature"; break;
                                case 23:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Speed Limit reached"; break;
                                case 24:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Bootloader Not Present"; break;
                                case 25:
                                    newError.Type = RealTimeErrorType.Warning;
                                    newError.Description = "Coil Overcharge Limit Reached"; break;
                                case 26:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Test Mode is Selected"; break;
                                case 27:
                                    {
                                        newError.Type = RealTimeErrorType.Information;
                                        // If there are pending changes for RAM, the user is asked
                                        // on the main thread instead of reloading. Otherwise
                                        // ReloadDevice(true) runs here, and that also runs
                                        // PerformCheckLimits.
                                        newError.Description = "Map Reloaded";
                                        // This error code needs a map reload
                                        if (ChangesDetectedToBeCommittedToRAM)
                                        {
                                            Device.BeginInvokeOnMainThread(delegate
                                            {
                                                ShowUploadDownloadConfirm(false, true, false);
                                            });
                                        }
                                        else
                                        {
                                            ReloadDevice(true);
                                        }
                                        // ...before showing the error in the error list.
                                    }
                                    break;
                                case 28:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "Map Sensor Error";
                                    }
                                    break;
                                case 29:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "TPS Sensor Failure";
                                    }
                                    break;
                                case 30:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "Lambda Sensor Failure";
                                    }
                                    break;
                                case 31:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "Water Temperature Sensor Failure";
                                    }
                                    break;
                                case 32:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "Air Temperature Sensor Failure";
                                    }
                                    break;
                                case 33:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "Altitude Sensor Failure";
                                    }
                                    break;
                                case 34:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "Fuel Pressure Sensor Failure";
                                    }
                                    break;
                                case 35:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "Potentiometer Sensor Failure";
                                    }
                                    break;
                                case 36:
                                    {
                                        newError.Type = RealTimeErrorType.Information;
                                        newError.Description = "Micro Fuel Activated";
                                    }
                                    break;
                                case 37:
                                    {
                                        newError.Type = RealTimeErrorType.Error;
                                        newError.Description = "Pedal Sensor Failure";
                                    }
                                    break;
                                // Codes 249 to 254 are handled separately from the 1–37 range.
                                // Every value not listed, meaning 38–248 and 255, falls to the
                                // default case.
                                case 249:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Request software to refresh"; break;
                                // A device start only prompts when changes were marked for RAM and
                                // IgnoreDeviceRestart is not set. Otherwise the flag is cleared,
                                // so it takes effect for exactly one restart report.
                                case 250:
                                    {
                                        newError.Type = RealTimeErrorType.Information;
                                        newError.Description = "Device started";

                                        // Was an upload or download to RAM detected to possibly trigger this error code?
                                        if (ChangesDetectedToBeCommittedToRAM)
                                        {
                                            // Was the system not changed to restart this way by the system itself?
                                            if (!IgnoreDeviceRestart)
                                            {
                                                Device.BeginInvokeOnMainThread(delegate
                                                {
                                                    ShowUploadDownloadConfirm(false, false, false);
                                                });
                                            }
                                            else
                                            {
                                                // Restore decision based on user input in the above alert-pop-confirmation
                                                IgnoreDeviceRestart = false;
                                            }
                                        }
                                    }
                                    break;
                                // Shows a closing alert on the main thread, sets
                                // BreakOutOfConnectionLoop, and then blocks the calling thread for
                                // 250 ms before the error is listed.
                                case 251:
                                    newError.Type = RealTimeErrorType.Warning;
                                    newError.Description = "Hardware class below firmware class";
                                    Device.BeginInvokeOnMainThread(delegate
                                    {
                                        DisplayAlert("Error", "Hardware class below firmware class. Unit has stopped responding and will be closed!", "OK");
                                    });
                                    BreakOutOfConnectionLoop = true;
                                    Thread.Sleep(250);
                                    break;
                                // Sets BreakOutOfConnectionLoop and sleeps 250 ms like code 251,
                                // but shows no alert.
                                case 252:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Incorrect Firmware Type Loaded";

                                    // firmware update
                                    BreakOutOfConnectionLoop = true;
                                    // firmware update

                                    Thread.Sleep(250);
                                    break;
                                // Handled the same as code 252: the break flag is set and the
                                // thread sleeps 250 ms, with no alert.
                                case 253:
                                    newError.Type = RealTimeErrorType.Error;
                                    newError.Description = "Code space is erased";

                                    // firmware update
                                    BreakOutOfConnectionLoop = true;
                                    // firmware update

                                    Thread.Sleep(250);
                                    break;
                                // Follows the same sequence as code 251, with a different alert
                                // text.
                                case 254:
                                    newError.Type = RealTimeErrorType.Information;
                                    newError.Description = "Incorrect Firmware Number Loaded";
                                    Device.BeginInvokeOnMainThread(delegate
                                    {
                                        DisplayAlert("Error", "Incorrect product firmware loaded. Unit has stopped responding!", "OK");
                                    });
                                    BreakOutOfConnectionLoop = true;
                                    Thread.Sleep(250);
                                    break;
                                // The unknown code is still listed, as an Error, with its numeric
                                // Code kept on the entry.
                                default:
                                    newError.Type = RealTimeErrorType.Error;
                                    newError.Description = "Error unknown";
                                    break;
                            }
                            // Maps the severity to one of three icon files, then puts the entry at
                            // the head of the list.
                            if (newError != null)
                            {
                                switch (newError.Type)
                                {
                                    case RealTimeErrorType.Information: newError.ImageSource = "icon_info.png"; break;
                                    case RealTimeErrorType.Warning: newError.ImageSource = "icon_warning.png"; break;
                                    case RealTimeErrorType.Error: newError.ImageSource = "icon_error.png"; break;
                                }
                                addErrorCode(newError);
                            }
                        }
                        // Runs for every changed byte, including 0, so the next packet is compared
                        // against this one.
                        LastErrorCode = data[9];
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return;
        }

        /// <summary>
        /// Rebuilds the list rather than changing it in place, so vm.RealtimeErrorList always holds
        /// a new List instance. The new entry goes first, then old entries follow, newest first.
        /// </summary>
        public void addErrorCode(RealTimeError err)
        {
            var oldErrorList = vm.RealtimeErrorList;
            vm.RealtimeErrorList = new List<RealTimeError>();
            vm.RealtimeErrorList.Insert(0, err);

            // The counter breaks after adding the old entry at index 25, so at most 26 old entries
            // are kept. Together with the new one the list holds at most 27. For example, an old
            // list of 30 becomes the new entry plus old items 0–25.
            var i = 0;
            foreach (var f in oldErrorList)
            {
                vm.RealtimeErrorList.Add(f);
                if (i == 25)
                {
                    break;
                }
                i++;
            }
        }



        /// <summary>
        /// Passes false to flashWriteDevice.
        /// </summary>
        private void flashWrite_Tapped(object sender, EventArgs e)
        {
            flashWriteDevice(false);
        }

        /// <summary>
        /// Pauses the device connection, lets the user pick a map file, and on success replaces the
        /// product and setup tables with data parsed from that file. It then closes both sockets
        /// and switches the view model to offline-map mode.
        /// </summary>
        private async void openFile_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The pause flag is set, then the method waits 250 ms before the picker opens.
                PauseDeviceConnectionThread = true;

                Thread.Sleep(250);

                PickOptions options = new()
                {
                    PickerTitle = "Please select a map file",
                };

                // PickAndShow returns null on cancel or on a picker exception, which leaves
                // binFile empty.
                var result = await PickAndShow(options);

                string binFile = "";


                // Only files whose name ends in ".ezecu", in any letter case, are read. Any other
                // pick falls through to the unpause step at the end.
                if (result != null && result.FileName != null && result.FileName.EndsWith(".ezecu", StringComparison.OrdinalIgnoreCase))
                {
                    //Getting Encoding
                    Encoding encoding = Encoding.GetEncoding(1252);

                    //Open File in Stream
                    if (encoding != null)
                    {
                        using StreamReader sr = new (result.FullPath, encoding);
                        // The whole file is read as text with code page 1252. The same string is
                        // then passed to both DeviceHelper file readers.
                        binFile = sr.ReadToEnd();
                    }
                    else
                    {
                        // On this path the pause flag is cleared before returning, so the
                        // connection thread resumes.
                        MainThread.BeginInvokeOnMainThread(delegate
                        {
                            DisplayAlert("Encoding Failure", "The device encoding was not found. File was not read!.", "Close");
                        });
                        PauseDeviceConnectionThread = false;

                        return;
                    }

                }

                // Only a non-empty file content switches the app into offline mode.
                if (binFile != null && binFile != "" && binFile.Length > 0)
                {
                    // Sets a image to indicate disconnect
                    if (vm.IconIndicator != "gif_disconnected.gif")
                    {
                        vm.IconIndicator = "gif_disconnected.gif";
                    }

                    // The product and setup tables are parsed from the file contents. The limit
                    // table is replaced by a new, default LimitTable instead of being read from
                    // the file.
                    App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(DeviceHelper.ReadProductDataFromFile(binFile));
                    App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(DeviceHelper.ReadSetupDataFromFile(binFile));
                    App.SharedConnectedDevice.LimitTableData = new LimitTable();

                    vm.DeviceConnectionImage = "icon_unplugged.png";
                    deviceConnectionImage.IsVisible = true;

                    // The Bluetooth socket is closed only if it exists and reports a connection.
                    // The Wi-Fi socket is closed only if it exists. Both references are then set
                    // to null below.
                    if (App.SharedConnectedDevice != null && App.SharedConnectedDevice.btSocket != null && App.SharedConnectedDevice.btSocket.IsConnected)
                        App.SharedConnectedDevice.btSocket.Close();
                    App.SharedConnectedDevice?.wifiSocket?.Close();

                    MainThread.BeginInvokeOnMainThread(delegate
                    {
                        deviceConnectionImage.IsVisible = true;
                    });

                    App.SharedConnectedDevice.btSocket = null;
                    App.SharedConnectedDevice.wifiSocket = null;

                    // This return skips the unpause step below, so PauseDeviceConnectionThread
                    // stays true after a map has been loaded offline.
                    vm.OfflineMap = true;

                    return;
                }

                // Reached when nothing was loaded. The connection thread is resumed, then the
                // method waits another 250 ms.
                PauseDeviceConnectionThread = false;
                Thread.Sleep(250);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }
        /// <summary>
        /// Returns the picked file, or null when the picker returns null or throws. Exceptions are
        /// reported to App Center and not rethrown.
        /// </summary>
        private async Task<FileResult> PickAndShow(PickOptions options)
        {
            try
            {
                var result = await FilePicker.PickAsync(options);
                if (result != null)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return null;
        }
        /// <summary>
        /// Reads the product, setup and limit tables from the device in that order, and each read
        /// happens only if the one before it returned bytes. The first failure shows an alert on
        /// the main thread and stops the chain. A showAlerts value of true also runs
        /// PerformCheckLimits after a full read.
        /// </summary>
        public void ReloadDevice(bool showAlerts = false)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(delegate
                {
                    vm.LoadingIndicatorMessage = "Reloading device data...";
                    vm.ShowLoadingIndicator = true;
                });


                // Replaces the command list with an empty one, so no previously queued
                // DeviceCommand carries over past the reload.
                commands = new List<DeviceCommand>();

                // The connection thread is paused, then the method waits 250 ms before the
                // btService reads start.
                PauseDeviceConnectionThread = true;
                Thread.Sleep(250);

                // All four tables are cleared before reading. After a failed read, that table and
                // every table after it stay null.
                App.SharedConnectedDevice.SetupTableData = null;
                App.SharedConnectedDevice.ProductDetails = null;
                App.SharedConnectedDevice.LimitTableData = null;
                App.SharedConnectedDevice.LimitTableByteArray = null;


                //Getting ProductID(s)
                var prdBytes = btService.ReadProductTable(App.SharedConnectedDevice);

                // An empty or null product table ends the reload with the device ID alert, and the
                // setup and limit tables are not requested.
                if (prdBytes != null && prdBytes.Length > 0)
                {
                    App.SharedConnectedDevice.ProductDetails = DeviceHelper.ReadProductInfoDataFromByteArray(prdBytes);

                    //Getting SetupData
                    var setBytes = btService.ReadSetupDataTable(App.SharedConnectedDevice);
                    if (setBytes != null && setBytes.Length > 0)
                    {
                        App.SharedConnectedDevice.SetupTableData = DeviceHelper.ReadSetupTableFromByteArray(setBytes);

                        //Getting LimitData
                        var limBytes = btService.ReadLimitTable(App.SharedConnectedDevice);
                        if (limBytes != null && limBytes.Length > 0)
                        {
                            App.SharedConnectedDevice.LimitTableData = DeviceHelper.ReadLimitTableFromByteArray(limBytes);
                            // The raw limit bytes are kept next to the parsed table.
                            App.SharedConnectedDevice.LimitTableByteArray = limBytes;

                            if (showAlerts)
                            {
                                PerformCheckLimits();
                            }

                            // "ReloadPage" is broadcast only after all three tables have been read
                            // successfully.
                            MessagingCenter.Send<object, object>(this, "ReloadPage", null);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(delegate
                            {
                                DisplayAlert("Reload Error", "The device limit table could not be read.", "Ok");
                            });
                        }

                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(delegate
                        {
                            DisplayAlert("Reload Error", "The device setup table could not be read.", "Ok");
                        });
                    }

                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(delegate
                    {
                        DisplayAlert("Reload Error", "The device ID table could not be read.", "Ok");
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported to App Center and shown as a generic reload alert.
                // Execution then continues to the cleanup below.
                Crashes.TrackError(ex);

                MainThread.BeginInvokeOnMainThread(delegate
                {
                    DisplayAlert("Reload Error", "An error occured reloading the device!", "Ok");
                });
            }

            // These steps sit outside the try, so the loading indicator is hidden and the
            // connection thread resumed on every path, including failures and exceptions.
            MainThread.BeginInvokeOnMainThread(delegate
            {
                vm.ShowLoadingIndicator = false;
            });
            PauseDeviceConnectionThread = false;
        }
    }
}
