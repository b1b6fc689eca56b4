/*
 * Sets which main-page menu entries are shown, and which status icon each sensor entry gets, from
 * the limit table and setup table held on the shared connected device. BuildMenuCallback first
 * collapses the three expanders. It then runs one independent check per sensor or feature: the
 * limit table decides whether the entry appears at all, and the current setup value decides its
 * icon and whether dependent graph or feature entries appear. Once the timing and fuel matrix
 * entries are settled, it calls SetupMatrixUI, which reads those two entries to decide whether the
 * matrix expander is shown. Exceptions are reported through App Center Crashes and swallowed, here
 * and in the back-button handler, which always reports the press as handled.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MyApp.Views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Nothing is cached between calls: each call reads LimitTableData and SetupTableData
        /// again. The sensor branches assign every item they own in both arms, so running this
        /// again after the tables change replaces the earlier result for those items.
        /// </summary>
        public void BuildMenuCallback()
        {
            // The try spans the whole rebuild. If a property access throws, for example on a null
            // device or table, the items already handled keep their new state and the rest keep
            // their old one. SetupMatrixUI is not reached in that case.
            try
            {
                // Collapsing the expanders first makes the rebuilt menu open folded, whatever was
                // expanded before; only IsExpanded changes here, not IsVisible.
                graphsExpander.IsExpanded = false;
                featuresExpander.IsExpanded = false;
                matrixExpander.IsExpanded = false;

                // This pattern is used for each sensor below: the entry is hidden only when Min
                // equals Max and that shared value is 255 or 0. Example: Min = Max = 255 hides it;
                // Min = 0, Max = 3 shows it; Min = Max = 2 also shows it, since the collapsed
                // value is neither 0 nor 255.
                if (App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == App.SharedConnectedDevice.LimitTableData.MapSensorModeMax && (App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == 255 || App.SharedConnectedDevice.LimitTableData.MapSensorModeMin == 0))
                {
                    mapSensorMenuItem.IsVisible = false;
                }
                else
                {
                    mapSensorMenuItem.IsVisible = true;
                    // Any setup mode above zero gets the done icon and zero gets the close icon.
                    // The icon is only assigned while the entry is visible, so a hidden entry
                    // keeps whatever source it last had.
                    if (App.SharedConnectedDevice.SetupTableData.MapSensorMode > 0)
                    {
                        mapSensorMenuItemIcon.Source = "icon_done.png";
                    }
                    else
                    {
                        mapSensorMenuItemIcon.Source = "icon_close.png";
                    }
                }
                // TPS adds a second level: its graph entry depends on the setup mode, not only on
                // the sensor entry being visible.
                if (App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == App.SharedConnectedDevice.LimitTableData.TPSSensorModeMax && (App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == 255 || App.SharedConnectedDevice.LimitTableData.TPSSensorModeMin == 0))
                {
                    tpsSensorMenuItem.IsVisible = false;
                    // The graph is hidden together with the sensor entry, so it cannot appear
                    // while its sensor entry is absent.
                    tpsGraphMenuItem.IsVisible = false;
                }
                else
                {
                    tpsSensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.TPSSensorMode > 0)
                    {
                        tpsSensorMenuItemIcon.Source = "icon_done.png";

                        // Mode 1 gives the done icon but no graph; only mode 2 or higher also
                        // shows the TPS graph. Example: TPSSensorMode = 1 gives done icon, graph
                        // hidden; TPSSensorMode = 2 gives done icon, graph shown.
                        if (App.SharedConnectedDevice.SetupTableData.TPSSensorMode > 1)
                        {
                            tpsGraphMenuItem.IsVisible = true;
                        }
                        else
                        {
                            tpsGraphMenuItem.IsVisible = false;
                        }
                    }
                    else
                    {
                        tpsSensorMenuItemIcon.Source = "icon_close.png";
                        tpsGraphMenuItem.IsVisible = false;
                    }
                }
                // Altitude follows the plain pattern with no dependent entries, so only the
                // entry's visibility and icon change.
                if (App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMax && (App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin == 255 || App.SharedConnectedDevice.LimitTableData.AltitudeSelectionTypeMin == 0))
                {
                    altitudeSensorMenuItem.IsVisible = false;
                }
                else
                {
                    altitudeSensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.AltitudeSelectionType > 0)
                    {
                        altitudeSensorMenuItemIcon.Source = "icon_done.png";
                    }
                    else
                    {
                        altitudeSensorMenuItemIcon.Source = "icon_close.png";
                    }

                }
                // Water temperature controls two graphs, and unlike TPS, any mode above zero shows
                // both of them.
                if (App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMax && (App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == 255 || App.SharedConnectedDevice.LimitTableData.WaterTempSensorModeMin == 0))
                {
                    waterSensorMenuItem.IsVisible = false;
                    waterTempGraphMenuItem.IsVisible = false;
                    waterTempCompGraphMenuItem.IsVisible = false;
                }
                else
                {
                    waterSensorMenuItem.IsVisible = true;

                    if (App.SharedConnectedDevice.SetupTableData.WaterTempSensorMode > 0)
                    {
                        waterSensorMenuItemIcon.Source = "icon_done.png";
                        waterTempGraphMenuItem.IsVisible = true;
                        waterTempCompGraphMenuItem.IsVisible = true;
                    }
                    else
                    {
                        waterSensorMenuItemIcon.Source = "icon_close.png";
                        waterTempGraphMenuItem.IsVisible = false;
                        waterTempCompGraphMenuItem.IsVisible = false;
                    }
                }
                // Air temperature has one dependent graph, shown for any mode above zero and
                // hidden whenever the sensor entry is hidden or its mode is zero.
                if (App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMax && (App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == 255 || App.SharedConnectedDevice.LimitTableData.AirTempSensorModeMin == 0))
                {
                    airSensorMenuItem.IsVisible = false;
                    airGraphMenuItem.IsVisible = false;
                }
                else
                {
                    airSensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.AirTempSensorMode > 0)
                    {
                        airSensorMenuItemIcon.Source = "icon_done.png";
                        airGraphMenuItem.IsVisible = true;
                    }
                    else
                    {
                        airSensorMenuItemIcon.Source = "icon_close.png";
                        airGraphMenuItem.IsVisible = false;
                    }
                }
                // Battery uses the same two-level rule as TPS: the charge voltage graph needs mode
                // 2 or higher, while mode 1 only sets the done icon.
                if (App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == App.SharedConnectedDevice.LimitTableData.BatterySensorModeMax && (App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == 255 || App.SharedConnectedDevice.LimitTableData.BatterySensorModeMin == 0))
                {
                    batterySensorMenuItem.IsVisible = false;
                    chargeVoltageGraphMenuItem.IsVisible = false;
                }
                else
                {
                    batterySensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.BatterySensorMode > 0)
                    {
                        batterySensorMenuItemIcon.Source = "icon_done.png";
                        if (App.SharedConnectedDevice.SetupTableData.BatterySensorMode > 1)
                        {
                            chargeVoltageGraphMenuItem.IsVisible = true;
                        }
                        else
                        {
                            chargeVoltageGraphMenuItem.IsVisible = false;
                        }
                    }
                    else
                    {
                        batterySensorMenuItemIcon.Source = "icon_close.png";
                        chargeVoltageGraphMenuItem.IsVisible = false;
                    }
                }
                // Lambda splits its dependents: the feature entry needs a mode above zero, while
                // both target-volts graphs need a mode above one. Example: LambdaSensorMode = 1
                // shows the feature entry and done icon but hides both graphs.
                if (App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMax && (App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == 255 || App.SharedConnectedDevice.LimitTableData.LambdaSensorModeMin == 0))
                {
                    lambdaSensorMenuItem.IsVisible = false;
                    lambdaTargetVoltsManGraphMenuItem.IsVisible = false;
                    lambdaTargetVoltsRPMGraphMenuItem.IsVisible = false;
                    lambdaFeatureMenuItem.IsVisible = false;
                }
                else
                {
                    lambdaSensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.LambdaSensorMode > 0)
                    {
                        lambdaFeatureMenuItem.IsVisible = true;
                        lambdaSensorMenuItemIcon.Source = "icon_done.png";
                        if (App.SharedConnectedDevice.SetupTableData.LambdaSensorMode > 1)
                        {
                            lambdaTargetVoltsManGraphMenuItem.IsVisible = true;
                            lambdaTargetVoltsRPMGraphMenuItem.IsVisible = true;
                        }
                        else
                        {
                            lambdaTargetVoltsManGraphMenuItem.IsVisible = false;
                            lambdaTargetVoltsRPMGraphMenuItem.IsVisible = false;
                        }
                    }
                    else
                    {
                        lambdaFeatureMenuItem.IsVisible = false;
                        lambdaSensorMenuItemIcon.Source = "icon_close.png";
                        lambdaTargetVoltsManGraphMenuItem.IsVisible = false;
                        lambdaTargetVoltsRPMGraphMenuItem.IsVisible = false;
                    }
                }
                // The POT selection entry follows the plain pattern: visibility from the limit
                // table, icon from the setup value.
                if (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMax && (App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == 255 || App.SharedConnectedDevice.LimitTableData.POTSelectionTypeMin == 0))
                {
                    potSensorMenuItem.IsVisible = false;
                }
                else
                {
                    potSensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.POTSelectionType > 0)
                    {
                        potSensorMenuItemIcon.Source = "icon_done.png";
                    }
                    else
                    {
                        potSensorMenuItemIcon.Source = "icon_close.png";
                    }

                }
                // Fuel pressure mirrors lambda: the pump control feature appears at mode 1 and up,
                // the pressure and setpoint graphs at mode 2 and up, and all three are hidden when
                // the sensor entry is.
                if (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == App.SharedConnectedDevice.LimitTableData.FuelPressureModeMax && (App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == 255 || App.SharedConnectedDevice.LimitTableData.FuelPressureModeMin == 0))
                {
                    fuelpressureSensorMenuItem.IsVisible = false;
                    fuelPressureGraphMenuItem.IsVisible = false;
                    fuelSetpointGraphMenuItem.IsVisible = false;
                    fuelPumpControlFeatureMenuItem.IsVisible = false;
                }
                else
                {
                    fuelpressureSensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.FuelPressureMode > 0)
                    {
                        fuelPumpControlFeatureMenuItem.IsVisible = true;
                        fuelpressureSensorMenuItemIcon.Source = "icon_done.png";
                        if (App.SharedConnectedDevice.SetupTableData.FuelPressureMode > 1)
                        {
                            fuelPressureGraphMenuItem.IsVisible = true;
                            fuelSetpointGraphMenuItem.IsVisible = true;
                        }
                        else
                        {
                            fuelPressureGraphMenuItem.IsVisible = false;
                            fuelSetpointGraphMenuItem.IsVisible = false;
                        }
                    }
                    else
                    {
                        fuelpressureSensorMenuItemIcon.Source = "icon_close.png";
                        fuelPressureGraphMenuItem.IsVisible = false;
                        fuelSetpointGraphMenuItem.IsVisible = false;
                        fuelPumpControlFeatureMenuItem.IsVisible = false;
                    }
                }

                // The crank TDC, cam home and both cam level input entries below follow the plain
                // pattern, setting only visibility and icon.
                if (App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin == App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMax && (App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin == 255 || App.SharedConnectedDevice.LimitTableData.CrankTDCSensorModeMin == 0))
                {
                    crankTDCSensorMenuItem.IsVisible = false;
                }
                else
                {
                    crankTDCSensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.CrankTDCSensorMode > 0)
                    {
                        crankTDCSensorMenuItemIcon.Source = "icon_done.png";
                    }
                    else
                    {
                        crankTDCSensorMenuItemIcon.Source = "icon_close.png";
                    }

                }
                if (App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin == App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMax && (App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin == 255 || App.SharedConnectedDevice.LimitTableData.CamHomeSensorModeMin == 0))
                {
                    camHomeSensorMenuItem.IsVisible = false;
                }
                else
                {
                    camHomeSensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.CamHomeSensorMode > 0)
                    {
                        camHomeSensorMenuItemIcon.Source = "icon_done.png";
                    }
                    else
                    {
                        camHomeSensorMenuItemIcon.Source = "icon_close.png";
                    }
                }
                if (App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin == App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMax && (App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin == 255 || App.SharedConnectedDevice.LimitTableData.Cam1LevelInputModeMin == 0))
                {
                    cam1SensorMenuItem.IsVisible = false;
                }
                else
                {
                    cam1SensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.Cam1LevelInputMode > 0)
                    {
                        cam1SensorMenuItemIcon.Source = "icon_done.png";
                    }
                    else
                    {
                        cam1SensorMenuItemIcon.Source = "icon_close.png";
                    }

                }
                if (App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin == App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMax && (App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin == 255 || App.SharedConnectedDevice.LimitTableData.Cam2LevelInputModeMin == 0))
                {
                    cam2SensorMenuItem.IsVisible = false;
                }
                else
                {
                    cam2SensorMenuItem.IsVisible = true;
                    if (App.SharedConnectedDevice.SetupTableData.Cam2LevelInputMode > 0)
                    {
                        cam2SensorMenuItemIcon.Source = "icon_done.png";
                    }
                    else
                    {
                        cam2SensorMenuItemIcon.Source = "icon_close.png";
                    }

                }
                // Anti-lag uses the same limit test but carries no icon and does not read the
                // setup table at all.
                if (App.SharedConnectedDevice.LimitTableData.AntiLagMin == App.SharedConnectedDevice.LimitTableData.AntiLagMax && (App.SharedConnectedDevice.LimitTableData.AntiLagMin == 255 || App.SharedConnectedDevice.LimitTableData.AntiLagMin == 0))
                {
                    antiLagMenuItem.IsVisible = false;
                }
                else
                {
                    antiLagMenuItem.IsVisible = true;
                }

                // Flat shift, like anti-lag, depends only on its limit range; its setup value
                // plays no part in whether it is shown.
                if (App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin == App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMax && (App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin == 255 || App.SharedConnectedDevice.LimitTableData.FlatShiftDelayMin == 0))
                {
                    flatShiftMenuItem.IsVisible = false;
                }
                else
                {
                    flatShiftMenuItem.IsVisible = true;
                }

                // Cam control uses a different test: it is hidden here only when all six VVTI TPS
                // limits equal 255. A 0 does not hide it, and any single limit other than 255
                // passes on to the pin check.
                if (App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMin == 255 && App.SharedConnectedDevice.LimitTableData.VVTICam1TPSMax == 255 &&
                    App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMin == 255 && App.SharedConnectedDevice.LimitTableData.VVTICam2TPSMax == 255 &&
                    App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMin == 255 && App.SharedConnectedDevice.LimitTableData.VVTIIntakeTPSMax == 255)
                {
                    camControlFeatureTreeViewItem.IsVisible = false;
                }
                else
                {
                    // With supported limits, the entry is still hidden when all three pin indexes
                    // are 0. Any non-zero index, for example only IntakeFlapPinIndex = 4, makes it
                    // visible.
                    if (App.SharedConnectedDevice.SetupTableData.Cam1PinIndex == 0 &&
                        App.SharedConnectedDevice.SetupTableData.Cam2PinIndex == 0 &&
                        App.SharedConnectedDevice.SetupTableData.IntakeFlapPinIndex == 0)
                    {
                        camControlFeatureTreeViewItem.IsVisible = false;
                    }
                    else
                    {
                        camControlFeatureTreeViewItem.IsVisible = true;
                    }
                }

                // Only 255 on both limits hides the trailing-degrees graph. Past that, it is shown
                // solely for EngineType 1, so any other engine type, including 0, hides it.
                if (App.SharedConnectedDevice.LimitTableData.EngineTypeMin == 255 && App.SharedConnectedDevice.LimitTableData.EngineTypeMax == 255)
                {
                    trailingDegreesGraphMenuItem.IsVisible = false;
                }
                else
                {
                    if (App.SharedConnectedDevice.SetupTableData.EngineType == 1)
                    {
                        trailingDegreesGraphMenuItem.IsVisible = true;
                    }
                    else
                    {
                        trailingDegreesGraphMenuItem.IsVisible = false;
                    }
                }

                // The injection-degrees graph inverts the usual sense: it is shown when
                // InjectionSyncTooth is 0 and hidden for any other value.
                if (App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMin == 255 && App.SharedConnectedDevice.LimitTableData.InjectionSyncToothMax == 255)
                {
                    injectionDegreesGraphMenuItem.IsVisible = false;
                }
                else
                {
                    if (App.SharedConnectedDevice.SetupTableData.InjectionSyncTooth == 0)
                    {
                        injectionDegreesGraphMenuItem.IsVisible = true;
                    }
                    else
                    {
                        injectionDegreesGraphMenuItem.IsVisible = false;
                    }
                }

                // All three timing entries are hidden when both limits are 255; otherwise
                // TimeTuningMode picks one case of the switch below.
                if (App.SharedConnectedDevice.LimitTableData.TimeTuningModeMin == 255 && App.SharedConnectedDevice.LimitTableData.TimeTuningModeMax == 255)
                {
                    timingMatrixMenuItem.IsVisible = false;
                    dynamicTimingGraphMenuItem.IsVisible = false;
                    cruiseTimingGraphMenuItem.IsVisible = false;
                }
                else
                {
                    // Modes 0 and 1 show only the two graphs; mode 2 shows the matrix and both
                    // graphs; modes 3 and 4 show the matrix and cruise graph but not the dynamic
                    // graph. A value outside 0 to 4 matches no case, so the three entries keep the
                    // visibility they had before this call.
                    switch (App.SharedConnectedDevice.SetupTableData.TimeTuningMode)
                    {
                        case 0:
                            timingMatrixMenuItem.IsVisible = false;
                            dynamicTimingGraphMenuItem.IsVisible = true;
                            cruiseTimingGraphMenuItem.IsVisible = true;
                            break;
                        case 1:
                            timingMatrixMenuItem.IsVisible = false;
                            dynamicTimingGraphMenuItem.IsVisible = true;
                            cruiseTimingGraphMenuItem.IsVisible = true;
                            break;
                        case 2:
                            timingMatrixMenuItem.IsVisible = true;
                            dynamicTimingGraphMenuItem.IsVisible = true;
                            cruiseTimingGraphMenuItem.IsVisible = true;
                            break;
                        case 3:
                            timingMatrixMenuItem.IsVisible = true;
                            dynamicTimingGraphMenuItem.IsVisible = false;
                            cruiseTimingGraphMenuItem.IsVisible = true;
                            break;
                        case 4:
                            timingMatrixMenuItem.IsVisible = true;
                            dynamicTimingGraphMenuItem.IsVisible = false;
                            cruiseTimingGraphMenuItem.IsVisible = true;
                            break;
                    }
                }

                // The fuel entries are all hidden when both fuel tuning limits are 255; otherwise
                // FuelTuningMode selects a case below.
                if (App.SharedConnectedDevice.LimitTableData.FuelTuningModeMin == 255 && App.SharedConnectedDevice.LimitTableData.FuelTuningModeMax == 255)
                {
                    fuelMatrixMenuItem.IsVisible = false;
                    fuelLoadGraphMenuItem.IsVisible = false;
                    fuelGraphMenuItem.IsVisible = false;
                }
                else
                {
                    // Modes 0 and 1 show both graphs without the matrix, and mode 4 shows the
                    // matrix and load graph. Modes 2 and 3 show the matrix and let
                    // MicroFuelingType decide the load graph. Values outside 0 to 4 leave all
                    // three entries unchanged.
                    switch (App.SharedConnectedDevice.SetupTableData.FuelTuningMode)
                    {
                        case 0:
                            fuelMatrixMenuItem.IsVisible = false;
                            fuelLoadGraphMenuItem.IsVisible = true;
                            fuelGraphMenuItem.IsVisible = true;
                            break;
                        case 1:
                            fuelMatrixMenuItem.IsVisible = false;
                            fuelLoadGraphMenuItem.IsVisible = true;
                            fuelGraphMenuItem.IsVisible = true;
                            break;
                        case 2:
                            fuelMatrixMenuItem.IsVisible = true;
                            // Only MicroFuelingType 2 adds the load graph here, and the fuel graph
                            // stays hidden either way. Example: FuelTuningMode 2 with
                            // MicroFuelingType 1 leaves the matrix as the only visible fuel entry.
                            if (App.SharedConnectedDevice.SetupTableData.MicroFuelingType == 2)
                            {
                                fuelLoadGraphMenuItem.IsVisible = true;
                                fuelGraphMenuItem.IsVisible = false;
                            }
                            else
                            {
                                fuelLoadGraphMenuItem.IsVisible = false;
                                fuelGraphMenuItem.IsVisible = false;
                            }
                            break;
                        case 3:
                            fuelMatrixMenuItem.IsVisible = true;
                            // Mode 3 repeats the mode 2 rule exactly, so the two cases must be
                            // kept in step if either changes.
                            if (App.SharedConnectedDevice.SetupTableData.MicroFuelingType == 2)
                            {
                                fuelLoadGraphMenuItem.IsVisible = true;
                                fuelGraphMenuItem.IsVisible = false;
                            }
                            else
                            {
                                fuelLoadGraphMenuItem.IsVisible = false;
                                fuelGraphMenuItem.IsVisible = false;
                            }
                            break;
                        case 4:
                            fuelMatrixMenuItem.IsVisible = true;
                            fuelLoadGraphMenuItem.IsVisible = true;
                            fuelGraphMenuItem.IsVisible = false;
                            break;
                    }
                }

                // Must run after both switches, because it reads the IsVisible values they just
                // set on the two matrix entries; called earlier, it would see the previous state.
                SetupMatrixUI();
            }
            catch (Exception ex)
            {
                // The exception is recorded as a handled error and not rethrown, so the caller
                // gets no signal that the rebuild stopped part way.
                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Derives the matrix expander's visibility purely from the current IsVisible of the timing
        /// and fuel matrix entries, so on its own it reflects whatever BuildMenuCallback last set
        /// for them.
        /// </summary>
        public void SetupMatrixUI()
        {
            // The expander is shown if at least one matrix entry is visible. Example:
            // TimeTuningMode 3 with FuelTuningMode 0 makes the timing matrix visible and the fuel
            // matrix hidden, so the expander is shown; modes 0 and 0 hide both and the expander.
            if (timingMatrixMenuItem.IsVisible || fuelMatrixMenuItem.IsVisible)
            {
                matrixExpander.IsVisible = true;
            }
            else
            {
                matrixExpander.IsVisible = false;
            }
        }

        /// <summary>
        /// Xamarin.Forms calls this for the hardware back button. Returning true marks the press as
        /// handled, so the default back navigation does not run and PerformExit(false) takes its
        /// place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                PerformExit(false);
            }
            catch (Exception ex)
            {
                // An exception from PerformExit is reported and swallowed, and the method still
                // returns true, so a failed exit does not fall through to the default back
                // handling.
                Crashes.TrackError(ex);
            }
            return true;
        }
    }
}
