/*
 * Holds a large set of paired lower and upper bounds, each stored as a public double property
 * whose name ends in Min or Max, and fills in default values for them when an instance is created.
 * The constructor is the only code with behaviour: it assigns 0 to nearly every minimum and a
 * maximum to most pairs, usually 255 but sometimes 25500, 25.5, 2.5, 30 or a small whole number.
 * Nothing in the class reads the bounds back, compares a value against them or relates one pair to
 * another. Any holder of an instance can overwrite any bound after construction, so values read
 * later may differ from the defaults set here.
 */
using System;

namespace MyApp.Models
{
    /// <summary>
    /// Every member is a public auto-property of type double with both getter and setter, so the
    /// type keeps no private state and any caller can change any bound. A Min and its matching Max
    /// are two independent properties. No setter compares a Min with its Max, so whatever order
    /// holds between them depends on the code that assigns them.
    /// </summary>
    public class LimitTable
    {
        /// <summary>
        /// Assigns each default with one direct property set per bound. No statement reads another
        /// property, so the order of the assignments does not change the result and any line can be
        /// moved or removed without affecting the others. A property not assigned here keeps the
        /// language default for double, 0.0. When an instance is created with an object
        /// initializer, the initializer runs after this body, so a bound given there replaces the
        /// value set here.
        /// </summary>
        public LimitTable()
        {
            // This first pair shows the pattern most pairs follow: minimum 0, maximum 255. Integer
            // literals such as these convert implicitly to double, so the stored values are
            // exactly 0.0 and 255.0 and compare equal to the integers 0 and 255.
            this.TimingSensorMin = 0;
            this.TimingSensorMax = 255;
            this.GearTeethMin = 0;
            this.GearTeethMax = 255;
            this.IgnitionCoilTypeMin = 0;
            // One of several pairs with a small maximum instead of 255. If the value is kept to
            // whole numbers, 0 to 2 allows three of them: 0, 1 and 2. The property type itself
            // accepts any double, such as 1.5, so a whole-number rule would have to be enforced by
            // the caller.
            this.IgnitionCoilTypeMax = 2;
            this.InjectorRatioMin = 0;
            this.InjectorRatioMax = 255;
            this.PreStartPrimePulseMin = 0;
            this.PreStartPrimePulseMax = 255;
            this.TPSSensorModeMin = 0;
            this.TPSSensorModeMax = 255;
            this.WaterTempSensorModeMin = 0;
            this.WaterTempSensorModeMax = 255;
            this.AirTempSensorModeMin = 0;
            this.AirTempSensorModeMax = 255;
            this.LambdaSensorModeMin = 0;
            this.LambdaSensorModeMax = 255;
            this.MapSensorModeMin = 0;
            this.MapSensorModeMax = 255;
            this.LambdaTargetVoltsMin = 0;
            this.LambdaTargetVoltsMax = 255;
            this.LambdaControlPercentageMin = 0;
            this.LambdaControlPercentageMax = 255;
            this.LambdaNumberOfSamplesMin = 0;
            this.LambdaNumberOfSamplesMax = 255;
            this.DualMapSelectionTypeMin = 0;
            // DualMapSelectionType is capped at 6, and POTSelectionType just below at 4. Both are
            // narrower than the 255 that most pairs use, and code reading these properties on a
            // fresh instance gets these narrower caps unless a caller has replaced them.
            this.DualMapSelectionTypeMax = 6;
            this.POTSelectionTypeMin = 0;
            this.POTSelectionTypeMax = 4;
            this.FuelCutRPMMin = 0;
            // The first pair with a maximum of 25500, which is 255 times 100. Every pair whose
            // name contains RPM uses this same 25500, from FuelCutRPM here through
            // LowWaterTempRPMLimit near the end, and so does TimingGraphSplit. A new RPM-named
            // pair that should match the others needs its Max set to 25500 explicitly, because
            // there is no shared constant.
            this.FuelCutRPMMax = 25500;
            this.FuelCutVacuumMin = 0;
            // A fractional maximum of 2.5, which an integer property could not hold.
            // AntiLagMapVacuumCutOffMax further down uses the same 2.5. Both 2.5 and the 25.5 used
            // elsewhere are sums of powers of two, so each is stored exactly as a double, and a
            // comparison against these bounds is not affected by rounding of the bound itself.
            this.FuelCutVacuumMax = 2.5;
            this.IdleActiveTPSMin = 0;
            this.IdleActiveTPSMax = 255;
            this.LambdaLowRPMLimitMin = 0;
            this.LambdaLowRPMLimitMax = 25500;
            this.LambdaHighLoadLimitMin = 0;
            this.LambdaHighLoadLimitMax = 255;
            this.CrankTDCSensorModeMin = 0;
            this.CrankTDCSensorModeMax = 255;
            this.CamHomeSensorModeMin = 0;
            this.CamHomeSensorModeMax = 255;
            this.BatterySensorModeMin = 0;
            this.BatterySensorModeMax = 255;
            this.AcceleratorPumpVacuumSensitivityMin = 0;
            this.AcceleratorPumpVacuumSensitivityMax = 255;
            this.AcceleratorPumpVacuumPercentageEnrichmentMin = 0;
            // 25.5 is a tenth of 255. It is the maximum here and for
            // AcceleratorPumpTPSPercentageEnrichment, MaxInjectionTime, PostStartEnrichment,
            // MicroFuelingInjectionTimeLimit, CoilChargeTimeHigh, CoilChargeTimeLow and
            // FuelOffset. Other pairs that also mention enrichment, such as
            // LaunchControlFuelEnrichment and AntiLagFuelEnrichment, use 255 instead, so the name
            // alone does not tell which maximum a pair gets.
            this.AcceleratorPumpVacuumPercentageEnrichmentMax = 25.5;
            this.AcceleratorPumpVacuumMaxRPMMin = 0;
            this.AcceleratorPumpVacuumMaxRPMMax = 25500;
            this.AcceleratorPumpTPSSensitivityMin = 0;
            this.AcceleratorPumpTPSSensitivityMax = 255;
            this.AcceleratorPumpTPSPercentageEnrichmentMin = 0;
            this.AcceleratorPumpTPSPercentageEnrichmentMax = 25.5;
            this.AcceleratorPumpTPSMaxRPMMin = 0;
            this.AcceleratorPumpTPSMaxRPMMax = 25500;
            this.CamIntakeRPMResolutionMin = 0;
            this.CamIntakeRPMResolutionMax = 25500;
            this.CamExhaustRPMResolutionMin = 0;
            this.CamExhaustRPMResolutionMax = 25500;
            this.CamIntakeTypeMin = 0;
            this.CamIntakeTypeMax = 255;
            this.CamExhaustTypeMin = 0;
            this.CamExhaustTypeMax = 255;
            this.IdleControlTargetRPMMin = 0;
            this.IdleControlTargetRPMMax = 25500;
            this.IdleControlStartOpeningPercentageMin = 0;
            this.IdleControlStartOpeningPercentageMax = 255;
            this.AcceleratorPumpTypeMin = 0;
            // AcceleratorPumpType is capped at 3, which allows the whole values 0 through 3, four
            // in all. IdleControlType and CrankSensorType below share this maximum of 3.
            this.AcceleratorPumpTypeMax = 3;
            this.TPSOffsetLowMin = 0;
            this.TPSOffsetLowMax = 255;
            this.TPSOffsetHighMin = 0;
            this.TPSOffsetHighMax = 255;
            this.SecondSplitFuelMin = 0;
            this.SecondSplitFuelMax = 255;
            this.FourthSplitFuelMin = 0;
            this.FourthSplitFuelMax = 255;
            this.MaxInjectionTimeMin = 0;
            this.MaxInjectionTimeMax = 25.5;
            this.PostStartEnrichmentMin = 0;
            this.PostStartEnrichmentMax = 25.5;
            this.WaterTemperatureSensorCalibratePercentageMin = 0;
            this.WaterTemperatureSensorCalibratePercentageMax = 255;
            this.TachoOutputPulsesPerRPMMin = 0;
            this.TachoOutputPulsesPerRPMMax = 25500;
            this.LaunchControlRPMLimiterMin = 0;
            this.LaunchControlRPMLimiterMax = 25500;
            this.LaunchControlTimingMin = 0;
            // LaunchControlTiming is capped at 30. It and AntiLagSparkTiming near the end are the
            // only two pairs with a maximum of 30. MaximumTiming and IgnitionTimingAdjustment keep
            // the usual 255, so pairs with timing in their names do not share one cap.
            this.LaunchControlTimingMax = 30;
            this.LaunchControlFuelEnrichmentMin = 0;
            this.LaunchControlFuelEnrichmentMax = 255;
            this.TwoStrokeEngineMin = 0;
            this.TwoStrokeEngineMax = 255;
            this.AirTemperatureSensorCalibratePercentageMin = 0;
            this.AirTemperatureSensorCalibratePercentageMax = 255;
            this.EngineTypeMin = 0;
            this.EngineTypeMax = 255;
            this.MapCalibrateValueMin = 0;
            this.MapCalibrateValueMax = 255;
            this.IdleControlOpenResponseTimeMin = 0;
            this.IdleControlOpenResponseTimeMax = 255;
            this.IdleControlCloseResponseTimeMin = 0;
            this.IdleControlCloseResponseTimeMax = 255;
            this.IdleControlMinCloseDutyMin = 0;
            this.IdleControlMinCloseDutyMax = 255;
            this.IdleControlMaxOpenDutyMin = 0;
            this.IdleControlMaxOpenDutyMax = 255;
            this.ThirdSplitFuelMin = 0;
            this.ThirdSplitFuelMax = 255;
            this.IdleControlTypeMin = 0;
            this.IdleControlTypeMax = 3;
            this.FuelTuningModeMin = 0;
            // FuelTuningMode runs from 0 to 4. TimeTuningMode, InjectionType, POTSelectionType and
            // CoilPackCombinationTypeID use the same 0 to 4, which allows five whole values.
            this.FuelTuningModeMax = 4;
            this.TimingGraphSplitMin = 0;
            this.TimingGraphSplitMax = 25500;
            this.MapSensorTypeMin = 0;
            // MapSensorType is capped at 70, a maximum that no other pair in this constructor
            // uses. With whole numbers this allows 71 values, 0 through 70.
            this.MapSensorTypeMax = 70;
            this.MaximumTimingMin = 0;
            this.MaximumTimingMax = 255;
            this.ThrottleSelectionTypeMin = 0;
            this.ThrottleSelectionTypeMax = 255;
            this.MaxTrailingDegreesMin = 0;
            this.MaxTrailingDegreesMax = 255;
            this.MicroFuelingInjectorDutyLimitMin = 0;
            this.MicroFuelingInjectorDutyLimitMax = 255;
            this.MicroFuelingInjectorRatioAdjustmentMin = 0;
            this.MicroFuelingInjectorRatioAdjustmentMax = 255;
            this.MicroFuelingInjectionTimeLimitMin = 0;
            this.MicroFuelingInjectionTimeLimitMax = 25.5;
            this.ManifoldPressureLimitMin = 0;
            this.ManifoldPressureLimitMax = 255;
            this.HighTemperatureLimitMin = 0;
            this.HighTemperatureLimitMax = 255;
            this.LambdaStartUpDelaySecondsMin = 0;
            this.LambdaStartUpDelaySecondsMax = 255;
            this.InjectionSyncToothMin = 0;
            this.InjectionSyncToothMax = 255;
            this.InjectionTypeMin = 0;
            this.InjectionTypeMax = 4;
            this.MapNumberMin = 0;
            this.MapNumberMax = 255;
            this.CrankTDCSensorTestModeMin = 0;
            this.CrankTDCSensorTestModeMax = 255;
            this.TPSOperationMin = 0;
            this.TPSOperationMax = 255;
            this.TPSGainMin = 0;
            this.TPSGainMax = 255;
            this.LimiterTypeMin = 0;
            // LimiterType is capped at 2, as are IgnitionCoilType and MicroFuelingType.
            this.LimiterTypeMax = 2;
            this.AuxiliaryOneMin = 0;
            this.AuxiliaryOneMax = 255;
            this.LaunchActivationMethodTypeMin = 0;
            // A maximum of 1 with a minimum of 0, so only two whole values fit, 0 and 1. The same
            // 0 to 1 range is given to EngineShutdownType, LambdaSensorBandType and
            // AdjustmentType.
            this.LaunchActivationMethodTypeMax = 1;
            this.CylindersTypeMin = 0;
            // CylindersType is capped at 12, and MapScale two pairs below at 7. Each is a plain
            // numeric range with no list of allowed values behind it in this class. For example, 5
            // passes a 0 to 12 check whether or not it means anything elsewhere.
            this.CylindersTypeMax = 12;
            this.RPMRangeMin = 0;
            this.RPMRangeMax = 25500;
            this.CoilChargeTimeHighMin = 0;
            this.CoilChargeTimeHighMax = 25.5;
            this.MapScaleMin = 0;
            this.MapScaleMax = 7;
            this.NormalRPMLimitMin = 0;
            this.NormalRPMLimitMax = 25500;
            this.EngineShutdownTypeMin = 0;
            this.EngineShutdownTypeMax = 1;
            this.CoilPackCombinationTypeIDMin = 0;
            this.CoilPackCombinationTypeIDMax = 4;
            this.HighTemperatureRPMLimitMin = 0;
            this.HighTemperatureRPMLimitMax = 25500;
            this.FuelPressureModeMin = 0;
            this.FuelPressureModeMax = 255;
            this.FuelSensorValueMin = 0;
            this.FuelSensorValueMax = 255;
            this.FuelSensorCalibrateMin = 0;
            this.FuelSensorCalibrateMax = 255;
            this.FuelControlSensitivityMin = 0;
            this.FuelControlSensitivityMax = 255;
            this.CoilChargeTimeLowMin = 0;
            this.CoilChargeTimeLowMax = 25.5;
            this.FirstSplitFuelMin = 0;
            this.FirstSplitFuelMax = 255;
            this.IgnitionTimingAdjustmentMin = 0;
            this.IgnitionTimingAdjustmentMax = 255;
            this.VTechTPSMin = 0;
            this.VTechTPSMax = 255;
            this.FifthSplitFuelMin = 0;
            this.FifthSplitFuelMax = 255;
            this.AuxiliaryTwoMin = 0;
            this.AuxiliaryTwoMax = 255;
            this.POTValueMin = 0;
            this.POTValueMax = 255;
            this.FuelSafetyPressureMin = 0;
            this.FuelSafetyPressureMax = 255;
            this.MapSyncToothMin = 0;
            this.MapSyncToothMax = 255;
            this.AltitudeSelectionTypeMin = 0;
            this.AltitudeSelectionTypeMax = 255;
            this.MicroFuelingTypeMin = 0;
            this.MicroFuelingTypeMax = 2;
            this.AspirationTypeMin = 0;
            this.AspirationTypeMax = 255;
            this.InjectorRealtimeActivateMin = 0;
            this.InjectorRealtimeActivateMax = 255;
            this.TimingRealtimeActivateMin = 0;
            this.TimingRealtimeActivateMax = 255;
            this.LambdaRPMHighLimitMin = 0;
            this.LambdaRPMHighLimitMax = 25500;
            this.FuelCutTPSMin = 0;
            this.FuelCutTPSMax = 255;
            this.AltitudeSensorCalibrationMin = 0;
            this.AltitudeSensorCalibrationMax = 255;
            this.TimeTuningModeMin = 0;
            this.TimeTuningModeMax = 4;
            this.TPSCalibrateRegisterMin = 0;
            this.TPSCalibrateRegisterMax = 255;
            this.FuelMatrixRPMResolutionMin = 0;
            this.FuelMatrixRPMResolutionMax = 25500;
            this.TimingMatrixRPMResolutionMin = 0;
            this.TimingMatrixRPMResolutionMax = 25500;
            this.Cam1LevelInputModeMin = 0;
            this.Cam1LevelInputModeMax = 255;
            this.Cam2LevelInputModeMin = 0;
            this.Cam2LevelInputModeMax = 255;
            this.LambdaSensorBandTypeMin = 0;
            this.LambdaSensorBandTypeMax = 1;
            this.FuelPumpLowLimitMin = 0;
            this.FuelPumpLowLimitMax = 255;
            this.FuelPumpHighLimitMin = 0;
            this.FuelPumpHighLimitMax = 255;
            this.AcceleratorPumpTPSStrokesMin = 0;
            this.AcceleratorPumpTPSStrokesMax = 255;
            this.AcceleratorPumpVacuumStrokesMin = 0;
            this.AcceleratorPumpVacuumStrokesMax = 255;
            this.FuelOffsetMin = 0;
            this.FuelOffsetMax = 25.5;
            this.VVTICam1RPMHighMin = 0;
            this.VVTICam1RPMHighMax = 25500;
            this.VVTICam1RPMLowMin = 0;
            this.VVTICam1RPMLowMax = 25500;
            this.VVTICam1TPSMin = 0;
            this.VVTICam1TPSMax = 255;
            this.VVTICam2RPMHighMin = 0;
            this.VVTICam2RPMHighMax = 25500;
            this.VVTICam2RPMLowMin = 0;
            this.VVTICam2RPMLowMax = 25500;
            this.VVTICam2TPSMin = 0;
            this.VVTICam2TPSMax = 255;
            this.VVTIIntakeRPMHighMin = 0;
            this.VVTIIntakeRPMHighMax = 25500;
            this.VVTIIntakeRPMLowMin = 0;
            this.VVTIIntakeRPMLowMax = 25500;
            this.VVTIIntakeTPSMin = 0;
            this.VVTIIntakeTPSMax = 255;
            this.FlatShiftDelayMin = 0;
            this.FlatShiftDelayMax = 255;
            this.AntiLagMin = 0;
            this.AntiLagMax = 255;
            this.AntiLagMinimumRPMMin = 0;
            this.AntiLagMinimumRPMMax = 25500;
            this.NumberOfGPOutputsAvailableMin = 0;
            this.NumberOfGPOutputsAvailableMax = 255;
            this.OnboardMapSensorMin = 0;
            this.OnboardMapSensorMax = 255;
            this.RPMOutputPinIndexMin = 0;
            this.RPMOutputPinIndexMax = 25500;
            // The eight injector trim pairs, INJ1 through INJ8, are the only pairs in the
            // constructor whose minimum is not 0. Each runs from 90 to 110, a span of 20 with 100
            // at its midpoint. For example, 95 lies 5 above the minimum and 15 below the maximum,
            // and 100 lies 10 from each end. Each of the eight is assigned separately, so changing
            // the trim range means editing all sixteen lines.
            this.INJ1TrimValueMin = 90;
            this.INJ1TrimValueMax = 110;
            this.INJ2TrimValueMin = 90;
            this.INJ2TrimValueMax = 110;
            this.INJ3TrimValueMin = 90;
            this.INJ3TrimValueMax = 110;
            this.INJ4TrimValueMin = 90;
            this.INJ4TrimValueMax = 110;
            this.INJ5TrimValueMin = 90;
            this.INJ5TrimValueMax = 110;
            this.INJ6TrimValueMin = 90;
            this.INJ6TrimValueMax = 110;
            this.INJ7TrimValueMin = 90;
            this.INJ7TrimValueMax = 110;
            this.INJ8TrimValueMin = 90;
            this.INJ8TrimValueMax = 110;
            this.NumberOfTrimInjectorsMin = 0;
            // The maximum of 8 matches the number of INJ trim pairs defined above. The class does
            // not link the two, so raising this bound adds no trim properties, and adding a trim
            // pair does not raise it.
            this.NumberOfTrimInjectorsMax = 8;
            this.POTOffsetLowMin = 0;
            this.POTOffsetLowMax = 255;
            this.POTOffsetHighMin = 0;
            this.POTOffsetHighMax = 255;
            this.LowWaterTempRPMLimitMin = 0;
            this.LowWaterTempRPMLimitMax = 25500;
            this.CrankSensorTypeMin = 0;
            this.CrankSensorTypeMax = 3;
            this.SynchronizingToothMin = 0;
            this.SynchronizingToothMax = 255;
            this.LaunchRecoverDelayMin = 0;
            this.LaunchRecoverDelayMax = 255;
            this.RapidFireFrequencyMin = 0;
            this.RapidFireFrequencyMax = 255;
            // AdjustmentType is assigned here, near the end, but its properties are declared in a
            // different place further up the property list. Because the constructor and the
            // property declarations are ordered independently, a pair can be found by name in one
            // list and not at the matching position in the other.
            this.AdjustmentTypeMin = 0;
            this.AdjustmentTypeMax = 1;
            this.AntiLagSparkTimingMin = 0;
            this.AntiLagSparkTimingMax = 30;
            this.AntiLagFuelEnrichmentMin = 0;
            this.AntiLagFuelEnrichmentMax = 255;
            this.AntiLagMapVacuumCutOffMin = 0;
            // AntiLagMapVacuumCutOff shares the fractional 2.5 maximum with FuelCutVacuum. Both
            // bounds are stored exactly as doubles.
            this.AntiLagMapVacuumCutOffMax = 2.5;
            this.AntiLagTPSCutOffMin = 0;
            this.AntiLagTPSCutOffMax = 255;
        }

        /// <summary>
        /// Properties are declared in nearly the same order the constructor assigns them, but not
        /// exactly. Position has no effect on behaviour. A new pair can go anywhere in this list,
        /// but it starts at 0.0 for both bounds unless the constructor also assigns it.
        /// </summary>
        public double TimingSensorMin { get; set; }
        public double TimingSensorMax { get; set; }
        public double GearTeethMin { get; set; }
        public double GearTeethMax { get; set; }
        /// <summary>
        /// Its default range, set in the constructor, is 0 to 2, not the usual 0 to 255.
        /// </summary>
        public double IgnitionCoilTypeMin { get; set; }
        public double IgnitionCoilTypeMax { get; set; }
        public double InjectorRatioMin { get; set; }
        public double InjectorRatioMax { get; set; }
        public double PreStartPrimePulseMin { get; set; }
        public double PreStartPrimePulseMax { get; set; }
        public double TPSSensorModeMin { get; set; }
        public double TPSSensorModeMax { get; set; }
        public double WaterTempSensorModeMin { get; set; }
        public double WaterTempSensorModeMax { get; set; }
        public double AirTempSensorModeMin { get; set; }
        public double AirTempSensorModeMax { get; set; }
        public double LambdaSensorModeMin { get; set; }
        public double LambdaSensorModeMax { get; set; }
        public double MapSensorModeMin { get; set; }
        public double MapSensorModeMax { get; set; }
        public double LambdaTargetVoltsMin { get; set; }
        public double LambdaTargetVoltsMax { get; set; }
        public double LambdaControlPercentageMin { get; set; }
        public double LambdaControlPercentageMax { get; set; }
        public double LambdaNumberOfSamplesMin { get; set; }
        public double LambdaNumberOfSamplesMax { get; set; }
        /// <summary>
        /// Defaults to 0 to 6 from the constructor. The POTSelectionType pair that follows defaults
        /// to 0 to 4.
        /// </summary>
        public double DualMapSelectionTypeMin { get; set; }
        public double DualMapSelectionTypeMax { get; set; }
        public double POTSelectionTypeMin { get; set; }
        public double POTSelectionTypeMax { get; set; }
        public double FuelCutRPMMin { get; set; }
        public double FuelCutRPMMax { get; set; }
        /// <summary>
        /// Both bounds are fractional-capable. The constructor sets 0 and 2.5, so a value such as
        /// 1.25 lies inside the default range.
        /// </summary>
        public double FuelCutVacuumMin { get; set; }
        public double FuelCutVacuumMax { get; set; }
        public double IdleActiveTPSMin { get; set; }
        public double IdleActiveTPSMax { get; set; }
        public double LambdaLowRPMLimitMin { get; set; }
        public double LambdaLowRPMLimitMax { get; set; }
        public double LambdaHighLoadLimitMin { get; set; }
        public double LambdaHighLoadLimitMax { get; set; }
        public double CrankTDCSensorModeMin { get; set; }
        public double CrankTDCSensorModeMax { get; set; }
        public double CamHomeSensorModeMin { get; set; }
        public double CamHomeSensorModeMax { get; set; }
        public double BatterySensorModeMin { get; set; }
        public double BatterySensorModeMax { get; set; }
        public double AcceleratorPumpVacuumSensitivityMin { get; set; }
        public double AcceleratorPumpVacuumSensitivityMax { get; set; }
        public double AcceleratorPumpVacuumPercentageEnrichmentMin { get; set; }
        public double AcceleratorPumpVacuumPercentageEnrichmentMax { get; set; }
        public double AcceleratorPumpVacuumMaxRPMMin { get; set; }
        public double AcceleratorPumpVacuumMaxRPMMax { get; set; }
        public double AcceleratorPumpTPSSensitivityMin { get; set; }
        public double AcceleratorPumpTPSSensitivityMax { get; set; }
        public double AcceleratorPumpTPSPercentageEnrichmentMin { get; set; }
        public double AcceleratorPumpTPSPercentageEnrichmentMax { get; set; }
        public double AcceleratorPumpTPSMaxRPMMin { get; set; }
        public double AcceleratorPumpTPSMaxRPMMax { get; set; }
        public double CamIntakeRPMResolutionMin { get; set; }
        public double CamIntakeRPMResolutionMax { get; set; }
        public double CamExhaustRPMResolutionMin { get; set; }
        public double CamExhaustRPMResolutionMax { get; set; }
        public double CamIntakeTypeMin { get; set; }
        public double CamIntakeTypeMax { get; set; }
        public double CamExhaustTypeMin { get; set; }
        public double CamExhaustTypeMax { get; set; }
        public double IdleControlTargetRPMMin { get; set; }
        public double IdleControlTargetRPMMax { get; set; }
        public double IdleControlStartOpeningPercentageMin { get; set; }
        public double IdleControlStartOpeningPercentageMax { get; set; }
        public double AcceleratorPumpTypeMin { get; set; }
        public double AcceleratorPumpTypeMax { get; set; }
        public double TPSOffsetLowMin { get; set; }
        public double TPSOffsetLowMax { get; set; }
        public double TPSOffsetHighMin { get; set; }
        public double TPSOffsetHighMax { get; set; }
        public double SecondSplitFuelMin { get; set; }
        public double SecondSplitFuelMax { get; set; }
        public double FourthSplitFuelMin { get; set; }
        public double FourthSplitFuelMax { get; set; }
        /// <summary>
        /// Defaults to 0 to 25.5, one of the pairs with a maximum one tenth of 255.
        /// </summary>
        public double MaxInjectionTimeMin { get; set; }
        public double MaxInjectionTimeMax { get; set; }
        public double PostStartEnrichmentMin { get; set; }
        public double PostStartEnrichmentMax { get; set; }
        public double WaterTemperatureSensorCalibratePercentageMin { get; set; }
        public double WaterTemperatureSensorCalibratePercentageMax { get; set; }
        public double TachoOutputPulsesPerRPMMin { get; set; }
        public double TachoOutputPulsesPerRPMMax { get; set; }
        public double LaunchControlRPMLimiterMin { get; set; }
        public double LaunchControlRPMLimiterMax { get; set; }
        public double LaunchControlTimingMin { get; set; }
        public double LaunchControlTimingMax { get; set; }
        public double LaunchControlFuelEnrichmentMin { get; set; }
        public double LaunchControlFuelEnrichmentMax { get; set; }
        public double TwoStrokeEngineMin { get; set; }
        public double TwoStrokeEngineMax { get; set; }
        public double AirTemperatureSensorCalibratePercentageMin { get; set; }
        public double AirTemperatureSensorCalibratePercentageMax { get; set; }
        public double EngineTypeMin { get; set; }
        public double EngineTypeMax { get; set; }
        public double MapCalibrateValueMin { get; set; }
        public double MapCalibrateValueMax { get; set; }
        public double IdleControlOpenResponseTimeMin { get; set; }
        public double IdleControlOpenResponseTimeMax { get; set; }
        public double IdleControlCloseResponseTimeMin { get; set; }
        public double IdleControlCloseResponseTimeMax { get; set; }
        public double IdleControlMinCloseDutyMin { get; set; }
        public double IdleControlMinCloseDutyMax { get; set; }
        public double IdleControlMaxOpenDutyMin { get; set; }
        public double IdleControlMaxOpenDutyMax { get; set; }
        public double ThirdSplitFuelMin { get; set; }
        public double ThirdSplitFuelMax { get; set; }
        public double IdleControlTypeMin { get; set; }
        public double IdleControlTypeMax { get; set; }
        public double FuelTuningModeMin { get; set; }
        public double FuelTuningModeMax { get; set; }
        public double TimingGraphSplitMin { get; set; }
        public double TimingGraphSplitMax { get; set; }
        /// <summary>
        /// The constructor gives this pair the unusual maximum of 70.
        /// </summary>
        public double MapSensorTypeMin { get; set; }
        public double MapSensorTypeMax { get; set; }
        public double MaximumTimingMin { get; set; }
        public double MaximumTimingMax { get; set; }
        public double ThrottleSelectionTypeMin { get; set; }
        public double ThrottleSelectionTypeMax { get; set; }
        public double MaxTrailingDegreesMin { get; set; }
        public double MaxTrailingDegreesMax { get; set; }
        public double MicroFuelingInjectorDutyLimitMin { get; set; }
        public double MicroFuelingInjectorDutyLimitMax { get; set; }
        public double MicroFuelingInjectorRatioAdjustmentMin { get; set; }
        public double MicroFuelingInjectorRatioAdjustmentMax { get; set; }
        public double MicroFuelingInjectionTimeLimitMin { get; set; }
        public double MicroFuelingInjectionTimeLimitMax { get; set; }
        public double ManifoldPressureLimitMin { get; set; }
        public double ManifoldPressureLimitMax { get; set; }
        public double HighTemperatureLimitMin { get; set; }
        public double HighTemperatureLimitMax { get; set; }
        public double LambdaStartUpDelaySecondsMin { get; set; }
        public double LambdaStartUpDelaySecondsMax { get; set; }
        public double InjectionSyncToothMin { get; set; }
        public double InjectionSyncToothMax { get; set; }
        public double InjectionTypeMin { get; set; }
        public double InjectionTypeMax { get; set; }
        public double MapNumberMin { get; set; }
        public double MapNumberMax { get; set; }
        public double CrankTDCSensorTestModeMin { get; set; }
        public double CrankTDCSensorTestModeMax { get; set; }
        public double TPSOperationMin { get; set; }
        public double TPSOperationMax { get; set; }
        public double TPSGainMin { get; set; }
        public double TPSGainMax { get; set; }
        public double LimiterTypeMin { get; set; }
        public double LimiterTypeMax { get; set; }
        public double AuxiliaryOneMin { get; set; }
        public double AuxiliaryOneMax { get; set; }
        public double LaunchActivationMethodTypeMin { get; set; }
        public double LaunchActivationMethodTypeMax { get; set; }
        /// <summary>
        /// Defaults to 0 to 12. MapScale a few lines below defaults to 0 to 7.
        /// </summary>
        public double CylindersTypeMin { get; set; }
        public double CylindersTypeMax { get; set; }
        public double RPMRangeMin { get; set; }
        public double RPMRangeMax { get; set; }
        public double CoilChargeTimeHighMin { get; set; }
        public double CoilChargeTimeHighMax { get; set; }
        public double MapScaleMin { get; set; }
        public double MapScaleMax { get; set; }
        public double NormalRPMLimitMin { get; set; }
        public double NormalRPMLimitMax{ get; set; }
        public double EngineShutdownTypeMin { get; set; }
        public double EngineShutdownTypeMax { get; set; }
        public double CoilPackCombinationTypeIDMin { get; set; }
        public double CoilPackCombinationTypeIDMax { get; set; }
        public double HighTemperatureRPMLimitMin { get; set; }
        public double HighTemperatureRPMLimitMax { get; set; }
        public double FuelPressureModeMin { get; set; }
        public double FuelPressureModeMax { get; set; }
        public double FuelSensorValueMin { get; set; }
        public double FuelSensorValueMax { get; set; }
        public double FuelSensorCalibrateMin { get; set; }
        public double FuelSensorCalibrateMax { get; set; }
        public double FuelControlSensitivityMin { get; set; }
        public double FuelControlSensitivityMax { get; set; }
        public double CoilChargeTimeLowMin { get; set; }
        public double CoilChargeTimeLowMax { get; set; }
        public double FirstSplitFuelMin { get; set; }
        public double FirstSplitFuelMax { get; set; }
        public double IgnitionTimingAdjustmentMin { get; set; }
        public double IgnitionTimingAdjustmentMax { get; set; }
        public double VTechTPSMin { get; set; }
        public double VTechTPSMax { get; set; }
        public double FifthSplitFuelMin { get; set; }
        public double FifthSplitFuelMax { get; set; }
        public double AuxiliaryTwoMin { get; set; }
        public double AuxiliaryTwoMax { get; set; }
        public double POTValueMin { get; set; }
        public double POTValueMax { get; set; }
        public double FuelSafetyPressureMin { get; set; }
        public double FuelSafetyPressureMax { get; set; }
        public double MapSyncToothMin { get; set; }
        public double MapSyncToothMax { get; set; }
        public double AltitudeSelectionTypeMin { get; set; }
        public double AltitudeSelectionTypeMax { get; set; }
        public double MicroFuelingTypeMin { get; set; }
        public double MicroFuelingTypeMax { get; set; }
        public double AspirationTypeMin { get; set; }
        public double AspirationTypeMax { get; set; }
        public double InjectorRealtimeActivateMin { get; set; }
        public double InjectorRealtimeActivateMax { get; set; }
        public double TimingRealtimeActivateMin { get; set; }
        public double TimingRealtimeActivateMax { get; set; }
        public double LambdaRPMHighLimitMin { get; set; }
        public double LambdaRPMHighLimitMax { get; set; }
        public double FuelCutTPSMin { get; set; }
        public double FuelCutTPSMax { get; set; }
        public double AltitudeSensorCalibrationMin { get; set; }
        public double AltitudeSensorCalibrationMax { get; set; }
        public double TimeTuningModeMin { get; set; }
        public double TimeTuningModeMax { get; set; }
        /// <summary>
        /// ECUCodeMin and ECUCodeMax receive no assignment in the constructor, so a new instance
        /// holds 0.0 for both. That range contains only the single value 0 until a caller sets one
        /// of the bounds.
        /// </summary>
        public double ECUCodeMin { get; set; }
        public double ECUCodeMax { get; set; }
        public double TPSCalibrateRegisterMin { get; set; }
        public double TPSCalibrateRegisterMax { get; set; }
        public double FuelMatrixRPMResolutionMin { get; set; }
        public double FuelMatrixRPMResolutionMax { get; set; }
        public double TimingMatrixRPMResolutionMin { get; set; }
        public double TimingMatrixRPMResolutionMax { get; set; }
        public double Cam1LevelInputModeMin { get; set; }
        public double Cam1LevelInputModeMax { get; set; }
        public double Cam2LevelInputModeMin { get; set; }
        public double Cam2LevelInputModeMax { get; set; }
        public double LambdaSensorBandTypeMin { get; set; }
        public double LambdaSensorBandTypeMax { get; set; }
        public double FuelPumpLowLimitMin { get; set; }
        public double FuelPumpLowLimitMax { get; set; }
        public double FuelPumpHighLimitMin { get; set; }
        public double FuelPumpHighLimitMax { get; set; }
        public double AcceleratorPumpTPSStrokesMin { get; set; }
        public double AcceleratorPumpTPSStrokesMax { get; set; }
        public double AcceleratorPumpVacuumStrokesMin { get; set; }
        public double AcceleratorPumpVacuumStrokesMax { get; set; }
        /// <summary>
        /// SponsorCounterMin and SponsorCounterMax are also not assigned in the constructor. Both
        /// start at 0.0, the default value for a double property.
        /// </summary>
        public double SponsorCounterMin { get; set; }
        public double SponsorCounterMax { get; set; }
        public double FuelOffsetMin { get; set; }
        public double FuelOffsetMax { get; set; }
        public double VVTICam1RPMHighMin { get; set; }
        public double VVTICam1RPMHighMax { get; set; }
        public double VVTICam1RPMLowMin { get; set; }
        public double VVTICam1RPMLowMax { get; set; }
        public double VVTICam1TPSMin { get; set; }
        public double VVTICam1TPSMax { get; set; }
        public double VVTICam2RPMHighMin { get; set; }
        public double VVTICam2RPMHighMax { get; set; }
        public double VVTICam2RPMLowMin { get; set; }
        public double VVTICam2RPMLowMax { get; set; }
        public double VVTICam2TPSMin { get; set; }
        public double VVTICam2TPSMax { get; set; }
        public double VVTIIntakeRPMHighMin { get; set; }
        public double VVTIIntakeRPMHighMax { get; set; }
        public double VVTIIntakeRPMLowMin { get; set; }
        public double VVTIIntakeRPMLowMax { get; set; }
        public double VVTIIntakeTPSMin { get; set; }
        public double VVTIIntakeTPSMax { get; set; }
        public double FlatShiftDelayMin { get; set; }
        public double FlatShiftDelayMax { get; set; }
        public double AntiLagMin { get; set; }
        public double AntiLagMax { get; set; }
        public double AntiLagMinimumRPMMin { get; set; }
        public double AntiLagMinimumRPMMax { get; set; }
        /// <summary>
        /// Declared here, but assigned near the end of the constructor, where it gets the range 0
        /// to 1.
        /// </summary>
        public double AdjustmentTypeMin { get; set; }
        public double AdjustmentTypeMax { get; set; }
        public double NumberOfGPOutputsAvailableMin { get; set; }
        public double NumberOfGPOutputsAvailableMax { get; set; }
        public double OnboardMapSensorMin { get; set; }
        public double OnboardMapSensorMax { get; set; }
        /// <summary>
        /// Its name contains RPM, and like every such pair it defaults to a maximum of 25500 rather
        /// than 255.
        /// </summary>
        public double RPMOutputPinIndexMin { get; set; }
        public double RPMOutputPinIndexMax { get; set; }
        /// <summary>
        /// The first of the eight trim pairs whose default minimum is 90 rather than 0. A fresh
        /// instance reports 90 and 110 for each of INJ1 through INJ8.
        /// </summary>
        public double INJ1TrimValueMin { get; set; }
        public double INJ1TrimValueMax { get; set; }
        public double INJ2TrimValueMin { get; set; }
        public double INJ2TrimValueMax { get; set; }
        public double INJ3TrimValueMin { get; set; }
        public double INJ3TrimValueMax { get; set; }
        public double INJ4TrimValueMin { get; set; }
        public double INJ4TrimValueMax { get; set; }
        public double INJ5TrimValueMin { get; set; }
        public double INJ5TrimValueMax { get; set; }
        public double INJ6TrimValueMin { get; set; }
        public double INJ6TrimValueMax { get; set; }
        public double INJ7TrimValueMin { get; set; }
        public double INJ7TrimValueMax { get; set; }
        public double INJ8TrimValueMin { get; set; }
        public double INJ8TrimValueMax { get; set; }
        public double NumberOfTrimInjectorsMin { get; set; }
        public double NumberOfTrimInjectorsMax { get; set; }
        /// <summary>
        /// POTDivMin and POTDivMax have no assignment in the constructor and start at 0.0 each.
        /// POTValue, POTOffsetLow and POTOffsetHigh, by contrast, default to 0 to 255.
        /// </summary>
        public double POTDivMin { get; set; }
        public double POTDivMax { get; set; }
        public double POTOffsetLowMin { get; set; }
        public double POTOffsetLowMax { get; set; }
        public double POTOffsetHighMin { get; set; }
        public double POTOffsetHighMax { get; set; }
        public double LowWaterTempRPMLimitMin { get; set; }
        public double LowWaterTempRPMLimitMax { get; set; }
        public double CrankSensorTypeMin { get; set; }
        public double CrankSensorTypeMax { get; set; }
        public double SynchronizingToothMin { get; set; }
        public double SynchronizingToothMax { get; set; }
        public double LaunchRecoverDelayMin { get; set; }
        public double LaunchRecoverDelayMax { get; set; }
        public double RapidFireFrequencyMin { get; set; }
        public double RapidFireFrequencyMax { get; set; }
        /// <summary>
        /// InjectionDegreesMin and InjectionDegreesMax are not assigned in the constructor, so both
        /// start at 0.0. This makes them the fourth pair, after ECUCode, SponsorCounter and POTDiv,
        /// whose default range is only the single value 0.
        /// </summary>
        public double InjectionDegreesMin { get; set; }
        public double InjectionDegreesMax { get; set; }
        /// <summary>
        /// Defaults to 0 to 30, one of only two pairs with that maximum.
        /// </summary>
        public double AntiLagSparkTimingMin { get; set; }
        public double AntiLagSparkTimingMax { get; set; }
        public double AntiLagFuelEnrichmentMin { get; set; }
        public double AntiLagFuelEnrichmentMax { get; set; }
        /// <summary>
        /// Defaults to 0 to 2.5, matching FuelCutVacuum. This is the only other pair with a maximum
        /// below 25.5 apart from the small whole-number caps.
        /// </summary>
        public double AntiLagMapVacuumCutOffMin { get; set; }
        public double AntiLagMapVacuumCutOffMax { get; set; }
        public double AntiLagTPSCutOffMin { get; set; }
        public double AntiLagTPSCutOffMax { get; set; }
    }
}
