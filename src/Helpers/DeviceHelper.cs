/*
 * Converts the device's byte tables to and from model objects and builds the byte requests that go
 * back to the device. The product table is mapped field by field by fixed index. The setup table
 * is mapped through name lists: each name is looked up as a SetupTable property by reflection, so
 * a list's order and its offsets decide where each value sits. The limit table walks the same
 * Settings order, skipping the names that have no limits. The map-file readers pull a fixed-length
 * table out of tagged text, and those bytes can then go to the byte-array readers.
 */
using System;
using System.Reflection;
using System.Text;
using MyApp.Models;
using Xamarin.Forms;

namespace MyApp.Helpers
{
    /// <summary>
    /// Reads and writes the device tables: the product (ID) table of 49 bytes, the setup table of 1794 bytes and the
    /// limit table, as the device sends them and as map files (.ezecu) keep them; builds the classification request.
    /// </summary>
    public static class DeviceHelper
    {
        /// <summary>
        /// Both the read check and the write buffer use this length. The firmware name fills its
        /// last 20 bytes, 29..48.
        /// </summary>
        public const int ProductTableLength = 49;
        /// <summary>
        /// The write request is one byte longer than this, because the write code goes in front of
        /// the table.
        /// </summary>
        public const int SetupTableLength = 1794;

        /// <summary>
        /// This code goes in front of the table only when CreateSetupTableByteArray builds a device
        /// write (forFile false).
        /// </summary>
        private const byte SetupWriteCode = 0xF8;
        private const byte ClassificationCode = 0xF9;
        /// <summary>
        /// The name ends exactly at ProductTableLength (29 + 20 = 49), so WriteText cannot go past
        /// the table.
        /// </summary>
        private const int FirmwareNameOffset = 29;
        private const int FirmwareNameLength = 20;
        private const int TextLength = 15;
        private const int PinsOffset = 239;
        /// <summary>
        /// This is 1606. GP1..GP10 take four bytes each (pin, type, low, high), from 1606 up to
        /// 1645, just before CamIntakeMatrixData at 1646.
        /// </summary>
        private const int GPOutputsOffset = 1536 + 70;
        /// <summary>
        /// This single byte follows CamExhaustMatrixData (1710 + 64 = 1774). Bytes 1775..1793 are
        /// neither read nor filled.
        /// </summary>
        private const int FailSafeOffset = 1774;

        // Setup bytes 0..167, one a setting, in this order: a three-part write [0xE6, index, value] sets setting[index].
        private static readonly string[] Settings =
        {
            /*   0 */ "TimingSensor", "GearTeeth", "IgnitionCoilType", "InjectorRatio",
            /*   4 */ "PreStartPrimePulse", "TPSSensorMode", "WaterTempSensorMode", "AirTempSensorMode",
            /*   8 */ "LambdaSensorMode", "MapSensorMode", "LambdaTargetVolts", "LambdaControlPercentage",
            /*  12 */ "LambdaNumberOfSamples", "DualMapSelectionType", "POTSelectionType", "FuelCutRPM",
            /*  16 */ "FuelCutVacuum", "IdleActiveTPS", "LambdaLowRPMLimit", "LambdaHighLoadLimit",
            /*  20 */ "CrankTDCSensorMode", "CamHomeSensorMode", "BatterySensorMode", "AcceleratorPumpVacuumSensitivity",
            /*  24 */ "AcceleratorPumpVacuumPercentageEnrichment", "AcceleratorPumpVacuumMaxRPM", "AcceleratorPumpTPSSensitivity", "AcceleratorPumpTPSPercentageEnrichment",
            /*  28 */ "AcceleratorPumpTPSMaxRPM", "CamIntakeRPMResolution", "CamExhaustRPMResolution", "CamIntakeType",
            /*  32 */ "CamExhaustType", "IdlePin1Index", "IdlePin2Index", "IdleControlTargetRPM",
            /*  36 */ "IdleControlStartOpeningPercentage", "AcceleratorPumpType", "TPSOffsetLow", "TPSOffsetHigh",
            /*  40 */ "SecondSplitFuel", "FourthSplitFuel", "MaxInjectionTime", "PostStartEnrichment",
            /*  44 */ "WaterTemperatureSensorCalibratePercentage", "TachoOutputPulsesPerRPM", "LaunchControlRPMLimiter", "LaunchControlTiming",
            /*  48 */ "LaunchControlFuelEnrichment", "TwoStrokeEngine", "AirTemperatureSensorCalibratePercentage", "EngineType",
            /*  52 */ "MapCalibrateValue", "IdleControlOpenResponseTime", "IdleControlCloseResponseTime", "IdleControlMinCloseDuty",
            /*  56 */ "IdleControlMaxOpenDuty", "ThirdSplitFuel", "IdleControlType", "FuelTuningMode",
            /*  60 */ "TimingGraphSplit", "MapSensorType", "MaximumTiming", "ThrottleSelectionType",
            /*  64 */ "MaxTrailingDegrees", "MicroFuelingInjectorDutyLimit", "MicroFuelingInjectorRatioAdjustment", "MicroFuelingInjectionTimeLimit",
            /*  68 */ "ManifoldPressureLimit", "HighTemperatureLimit", "LambdaStartUpDelaySeconds", "InjectionSyncTooth",
            /*  72 */ "InjectionType", "MapNumber", "CrankTDCSensorTestMode", "TPSOperation",
            /*  76 */ "TPSGain", "LimiterType", "AuxiliaryOne", "LaunchActivationMethodType",
            /*  80 */ "CylindersType", "RPMRange", "CoilChargeTimeHigh", "MapScale",
            /*  84 */ "NormalRPMLimit", "EngineShutdownType", "CoilPackCombinationTypeID", "HighTemperatureRPMLimit",
            /*  88 */ "FuelPressureMode", "FuelSensorValue", "FuelSensorCalibrate", "FuelControlSensitivity",
            /*  92 */ "CoilChargeTimeLow", "FirstSplitFuel", "IgnitionTimingAdjustment", "VTechTPS",
            /*  96 */ "FifthSplitFuel", "AuxiliaryTwo", "POTValue", "FuelSafetyPressure",
            /* 100 */ "MapSyncTooth", "AltitudeSelectionType", "MicroFuelingType", "AspirationType",
            /* 104 */ "InjectorRealtimeActivate", "TimingRealtimeActivate", "LambdaRPMHighLimit", "FuelCutTPS",
            /* 108 */ "AltitudeSensorCalibration", "TimeTuningMode", "ECUCode", "TPSDiv",
            /* 112 */ "TPSCalibrateRegister", "FuelMatrixRPMResolution", "TimingMatrixRPMResolution", "Cam1LevelInputMode",
            /* 116 */ "Cam2LevelInputMode", "LambdaSensorBandType", "FuelPumpLowLimit", "FuelPumpHighLimit",
            /* 120 */ "AcceleratorPumpTPSStrokes", "AcceleratorPumpVacuumStrokes", "SponsorCounter", "FuelOffset",
            /* 124 */ "VVTICam1RPMHigh", "VVTICam1RPMLow", "VVTICam1TPS", "VVTICam2RPMHigh",
            /* 128 */ "VVTICam2RPMLow", "VVTICam2TPS", "VVTIIntakeRPMHigh", "VVTIIntakeRPMLow",
            /* 132 */ "VVTIIntakeTPS", "FlatShiftDelay", "AntiLag", "AntiLagMinimumRPM",
            /* 136 */ "AdjustmentType", "NumberOfGPOutputsAvailable", "OnboardMapSensor", "FuelPumpPinIndex",
            /* 140 */ "MicroFuelPinIndex", "Cam1PinIndex", "Cam2PinIndex", "IntakeFlapPinIndex",
            /* 144 */ "RPMOutputPinIndex", "INJ1TrimValue", "INJ2TrimValue", "INJ3TrimValue",
            /* 148 */ "INJ4TrimValue", "INJ5TrimValue", "INJ6TrimValue", "INJ7TrimValue",
            /* 152 */ "INJ8TrimValue", "NumberOfTrimInjectors", "POTDiv", "POTOffsetLow",
            /* 156 */ "POTOffsetHigh", "LowWaterTempRPMLimit", "SetupSave", "CrankSensorType",
            /* 160 */ "SynchronizingTooth", "LaunchRecoverDelay", "RapidFireFrequency", "InjectionDegrees",
            /* 164 */ "AntiLagSparkTiming", "AntiLagFuelEnrichment", "AntiLagMapVacuumCutOff", "AntiLagTPSCutOff"
        };

        // The limit table holds a (min, max) byte pair for every other setting, in setting order.
        private static readonly string[] SettingsWithoutLimits =
        {
            "IdlePin1Index", "IdlePin2Index", "TPSDiv", "FuelPumpPinIndex", "MicroFuelPinIndex",
            "Cam1PinIndex", "Cam2PinIndex", "IntakeFlapPinIndex", "SetupSave",
        };

        // Raw byte = RPM / 100.
        private static readonly string[] RpmSettings =
        {
            "FuelCutRPM", "LambdaLowRPMLimit", "AcceleratorPumpVacuumMaxRPM", "AcceleratorPumpTPSMaxRPM",
            "CamIntakeRPMResolution", "CamExhaustRPMResolution", "IdleControlTargetRPM", "LaunchControlRPMLimiter",
            "TimingGraphSplit", "RPMRange", "NormalRPMLimit", "HighTemperatureRPMLimit", "LambdaRPMHighLimit",
            "FuelMatrixRPMResolution", "TimingMatrixRPMResolution", "VVTICam1RPMHigh", "VVTICam1RPMLow",
            "VVTICam2RPMHigh", "VVTICam2RPMLow", "VVTIIntakeRPMHigh", "VVTIIntakeRPMLow", "AntiLagMinimumRPM",
            "LowWaterTempRPMLimit",
        };

        // Raw byte = value * 10.
        private static readonly string[] TenthSettings =
        {
            "AcceleratorPumpVacuumPercentageEnrichment", "AcceleratorPumpTPSPercentageEnrichment", "MaxInjectionTime",
            "PostStartEnrichment", "MicroFuelingInjectionTimeLimit", "CoilChargeTimeHigh", "CoilChargeTimeLow",
            "FuelOffset", "MapScale", "FuelSensorValue", "FuelSafetyPressure", "ManifoldPressureLimit",
        };

        // Raw byte = bar * 100.
        private static readonly string[] HundredthSettings = { "FuelCutVacuum", "AntiLagMapVacuumCutOff" };

        // Text settings: 15 characters from their offset, NUL padded.
        private static readonly (string Name, int Offset)[] Texts =
        {
            ("VehicleName", 170), ("VehicleModel", 185), ("EngineTypeDescription", 200),
        };

        // Byte arrays: charts and matrices, in 256-byte pages (three-part write 0xE6 + page); graph writes replace one whole chart.
        private static readonly (string Name, int Offset, int Length)[] Blocks =
        {
            ("MapPassword", 236, 3),
            ("ManifoldVSFuelPressureChartData", 256, 64),
            ("LowCompensationPressureChartData", 320, 32),
            ("LowCruiseCompensationPressureChartData", 352, 32),
            ("CruiseCompensationPressureChartData", 384, 32),
            ("HighCruiseCompensationPressureChartData", 416, 32),
            ("WOTCompensationPressureChartData", 448, 32),
            ("MicroFuelVacuumCorrectionChartData", 480, 32),
            ("FuelMatrixData", 512, 256),
            ("TimingChartData", 768, 150),
            ("ManifoldPressureChartDataLowData", 918, 32),
            ("ManifoldPressureChartDataHighData", 950, 32),
            ("TrailingDegreesChartData", 982, 30),
            ("FuelPressureSetPointChartData", 1012, 12),
            ("TimingMatrixData", 1024, 256),
            ("WaterTemperatureFuelChartData", 1280, 18),
            ("WaterTemperatureTimingChartData", 1298, 18),
            ("WaterPrimeChartData", 1316, 18),
            ("WaterAccTPSChartData", 1334, 18),
            ("WaterAccMAPChartData", 1352, 18),
            ("WaterStartEnrichmentChartData", 1370, 18),
            ("AirTemperatureFuelChartData", 1388, 18),
            ("AirTemperatureTimingChartData", 1406, 18),
            ("LambdaManifoldPressureChartData", 1424, 24),
            ("LambdaRPMCompensationChartData", 1448, 24),
            ("InjectionDegreesPrimaryChartData", 1472, 15),
            ("InjectionDegreesSecondaryChartData", 1487, 15),
            ("TPSCompensationChartData", 1502, 20),
            ("ChargeVoltageFuelCompesationChartData", 1522, 20),
            ("ChargeVoltageTimingCompesationChartData", 1542, 20),
            ("FuelPressureCorrectionChartData", 1562, 30),
            ("CamIntakeMatrixData", 1646, 64),
            ("CamExhaustMatrixData", 1710, 64),
        };

        // Driver pins, one byte each from byte 239.
        private static readonly string[] Pins =
        {
            "Coil1PinIndex", "Coil2PinIndex", "Coil3PinIndex", "Coil4PinIndex",
            "Coil5PinIndex", "Coil6PinIndex", "Coil7PinIndex", "Coil8PinIndex",
            "Injector1PinIndex", "Injector2PinIndex", "Injector3PinIndex", "Injector4PinIndex",
            "Injector5PinIndex", "Injector6PinIndex", "Injector7PinIndex", "Injector8PinIndex",
            "AntiLagPinIndex",
        };

        /// <summary>
        /// Encoding.GetEncoding(1252) in ReadTaggedTable needs the code-pages provider on .NET
        /// Core, and this constructor registers it before any member runs. Registering it again in
        /// Program.Main does no harm.
        /// </summary>
        static DeviceHelper()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Throws ArgumentException for null or short input. Extra bytes past 49 are ignored. Each
        /// byte maps to one field by index, and SponsorCounter is read big-endian, so bytes 0x01,
        /// 0x2C give 300.
        /// </summary>
        public static Product ReadProductInfoDataFromByteArray(byte[] data)
        {
            if (data == null || data.Length < ProductTableLength)
            {
                throw new ArgumentException("The product table has " + ProductTableLength + " bytes.", nameof(data));
            }

            var product = new Product
            {
                HardwareReleaseLowID = data[0],
                HardwareReleaseHighID = data[1],
                ProductReleaseID = data[2],
                Credits = data[3],
                FirmwareTypeLocked = data[4],
                FirmwareNumberLocked = data[5],
                DeviceHardwareStatus = data[6],
                FirmwareProgramNo = data[7],
                SoftwareVersion = data[8],
                ProtocolVersion = data[9],
                FirmwareVersion = data[10],
                CustomerHighByte = data[11],
                CustomerLowByte = data[12],
                DeviceSerialNumber3 = data[13],
                DeviceSerialNumber2 = data[14],
                DeviceSerialNumber1 = data[15],
                DeviceSerialNumber0 = data[16],
                BoardSerialNumber3 = data[17],
                BoardSerialNumber2 = data[18],
                BoardSerialNumber1 = data[19],
                BoardSerialNumber0 = data[20],
                SponsorCounter = (short)(data[21] << 8 | data[22]),
                StartStatus = data[23],
                RandomCode3 = data[24],
                RandomCode2 = data[25],
                RandomCode1 = data[26],
                RandomCode0 = data[27],
                DeviceFeatures = data[28],
                FirmwareName = ReadText(data, FirmwareNameOffset, FirmwareNameLength),
            };
            // For example, customer bytes high 2 and low 5 give 2 * 256 + 5 = 517.
            product.CalculatedCustomerCode = product.CustomerHighByte * 256 + product.CustomerLowByte;
            // In the table the low byte comes first (index 0), while the customer code stores its
            // high byte first. So bytes 0x02, 0x01 give 0x0102 = 258.
            product.CalculatedHardwareReleaseID = product.HardwareReleaseHighID * 256 + product.HardwareReleaseLowID;
            // Both serials are shown as four three-digit groups, most significant byte first,
            // taken from indexes 13..16 and 17..20.
            product.CalculatedSerialNo = SerialText(data, 13);
            product.CalculatedBoardSerialNo = SerialText(data, 17);
            product.SWDesignation = product.FirmwareName;
            product.HWDesignation = product.CalculatedHardwareReleaseID.ToString();
            // For example, SoftwareVersion 7 and FirmwareVersion 3 give "007.03".
            product.SWVersion = product.SoftwareVersion.ToString("000") + "." + product.FirmwareVersion.ToString("00");
            return product;
        }

        /// <summary>
        /// This reverses ReadProductInfoDataFromByteArray. The Calculated* and designation fields
        /// are not stored; they are derived again on the next read.
        /// </summary>
        public static byte[] CreateProductByteArray(Product product)
        {
            var data = new byte[ProductTableLength];
            data[0] = (byte)product.HardwareReleaseLowID;
            data[1] = (byte)product.HardwareReleaseHighID;
            data[2] = (byte)product.ProductReleaseID;
            data[3] = (byte)product.Credits;
            data[4] = (byte)product.FirmwareTypeLocked;
            data[5] = (byte)product.FirmwareNumberLocked;
            data[6] = (byte)product.DeviceHardwareStatus;
            data[7] = (byte)product.FirmwareProgramNo;
            data[8] = (byte)product.SoftwareVersion;
            data[9] = (byte)product.ProtocolVersion;
            data[10] = (byte)product.FirmwareVersion;
            data[11] = (byte)product.CustomerHighByte;
            data[12] = (byte)product.CustomerLowByte;
            data[13] = product.DeviceSerialNumber3;
            data[14] = product.DeviceSerialNumber2;
            data[15] = product.DeviceSerialNumber1;
            data[16] = product.DeviceSerialNumber0;
            data[17] = product.BoardSerialNumber3;
            data[18] = product.BoardSerialNumber2;
            data[19] = product.BoardSerialNumber1;
            data[20] = product.BoardSerialNumber0;
            // This writes big-endian, matching the read: 300 becomes 0x01, 0x2C.
            data[21] = (byte)(product.SponsorCounter >> 8);
            data[22] = (byte)product.SponsorCounter;
            data[23] = (byte)product.StartStatus;
            data[24] = product.RandomCode3;
            data[25] = product.RandomCode2;
            data[26] = product.RandomCode1;
            data[27] = product.RandomCode0;
            data[28] = product.DeviceFeatures;
            // Names longer than 20 Latin-1 bytes are cut. Shorter names leave the rest zero, which
            // ReadText treats as the end.
            WriteText(data, FirmwareNameOffset, FirmwareNameLength, product.FirmwareName);
            return data;
        }

        /// <summary>
        /// Every name in Settings, Texts, Blocks, Pins and GP1..GP10 must be a public SetupTable
        /// property; otherwise SetupProperty returns null and SetValue throws.
        /// </summary>
        public static SetupTable ReadSetupTableFromByteArray(byte[] data)
        {
            if (data == null || data.Length < SetupTableLength)
            {
                throw new ArgumentException("The setup table has " + SetupTableLength + " bytes.", nameof(data));
            }

            var setup = new SetupTable();
            // Setting i is byte i, so inserting or reordering a name in Settings shifts every
            // later setting and also the limit-table pairing.
            for (int i = 0; i < Settings.Length; i++)
            {
                PropertyInfo property = SetupProperty(Settings[i]);
                // ChangeType turns the byte into the property's own type, whether int, bool,
                // double or another convertible type.
                property.SetValue(setup, Convert.ChangeType(data[i], property.PropertyType));
            }
            foreach (var (name, offset) in Texts)
            {
                SetupProperty(name).SetValue(setup, ReadText(data, offset, TextLength));
            }
            // Each block gets its own copy, so editing a chart does not change the input array.
            foreach (var (name, offset, length) in Blocks)
            {
                var block = new byte[length];
                Array.Copy(data, offset, block, 0, length);
                SetupProperty(name).SetValue(setup, block);
            }
            for (int i = 0; i < Pins.Length; i++)
            {
                // The value is boxed as int, so these properties must be int; the write path
                // unboxes them as int as well.
                SetupProperty(Pins[i]).SetValue(setup, (int)data[PinsOffset + i]);
            }
            for (int n = 1; n <= 10; n++)
            {
                // For example, n = 3 gives offset 1606 + 8 = 1614.
                int offset = GPOutputsOffset + 4 * (n - 1);
                var output = new GPOutput { PinIndex = data[offset], TypeID = data[offset + 1], LowLimit = data[offset + 2], HighLimit = data[offset + 3] };
                SetupProperty("GP" + n).SetValue(setup, output);
            }
            setup.failSafeValue = data[FailSafeOffset];
            return setup;
        }

        /// <summary>
        /// forFile: the 1794-byte table as a map file keeps it; otherwise the full setup write for the device, 0xF8 and the table.
        /// </summary>
        public static byte[] CreateSetupTableByteArray(SetupTable setup, bool forFile)
        {
            // Bytes that no list covers, such as 168..169, 215..235, 1592..1605 and 1775..1793,
            // stay zero in the result.
            var data = new byte[SetupTableLength];
            for (int i = 0; i < Settings.Length; i++)
            {
                // Any numeric or bool property goes through Convert.ToInt32 first, and the byte
                // cast keeps only the low 8 bits.
                data[i] = (byte)Convert.ToInt32(SetupProperty(Settings[i]).GetValue(setup));
            }
            foreach (var (name, offset) in Texts)
            {
                WriteText(data, offset, TextLength, (string)SetupProperty(name).GetValue(setup));
            }
            foreach (var (name, offset, length) in Blocks)
            {
                // A null block leaves its range zero.
                if (SetupProperty(name).GetValue(setup) is byte[] block)
                {
                    // A longer array is cut to the block length. A shorter one leaves the rest of
                    // the range zero.
                    Array.Copy(block, 0, data, offset, Math.Min(block.Length, length));
                }
            }
            for (int i = 0; i < Pins.Length; i++)
            {
                // The unbox needs the property to hold an int, which matches how the read path
                // stores pins.
                data[PinsOffset + i] = (byte)(int)SetupProperty(Pins[i]).GetValue(setup);
            }
            for (int n = 1; n <= 10; n++)
            {
                // A GP property left null leaves its four bytes zero.
                if (SetupProperty("GP" + n).GetValue(setup) is GPOutput output)
                {
                    int offset = GPOutputsOffset + 4 * (n - 1);
                    data[offset] = (byte)output.PinIndex;
                    data[offset + 1] = (byte)output.TypeID;
                    data[offset + 2] = (byte)output.LowLimit;
                    data[offset + 3] = (byte)output.HighLimit;
                }
            }
            data[FailSafeOffset] = (byte)setup.failSafeValue;

            // The map-file form has no command byte, and ReadSetupTableFromByteArray reads it back
            // directly.
            if (forFile)
            {
                return data;
            }
            // This gives 1795 bytes: the write code at index 0 and the table from index 1.
            var request = new byte[1 + SetupTableLength];
            request[0] = SetupWriteCode;
            Array.Copy(data, 0, request, 1, SetupTableLength);
            return request;
        }

        /// <summary>
        /// The limit table is a (min, max) byte pair per setting in LimitTable order; the values come back in the units
        /// the pages show. A pair 255/255 (feature not on this device) is kept as 255/255. Missing pairs keep the defaults.
        /// </summary>
        public static LimitTable ReadLimitTableFromByteArray(byte[] data)
        {
            // When data is null, a fresh LimitTable with its default values comes back.
            var limits = new LimitTable();
            if (data == null)
            {
                return limits;
            }

            // The pair index counts only settings that have limits. With 168 settings and 9
            // without limits there are 159 pairs, which is 318 bytes.
            int pair = 0;
            foreach (string setting in Settings)
            {
                // Skipping here without advancing pair keeps later settings lined up with their
                // bytes.
                if (Array.IndexOf(SettingsWithoutLimits, setting) >= 0)
                {
                    continue;
                }
                // A short table fills only the pairs it fully holds. For example, 10 bytes fill
                // the first 5 limited settings.
                if (2 * pair + 1 < data.Length)
                {
                    byte min = data[2 * pair];
                    byte max = data[2 * pair + 1];
                    bool notSupported = min == 255 && max == 255;
                    // The conditional expression mixes int and double, so even 255 is passed as
                    // the double 255.0. The Min and Max properties must therefore accept a double.
                    typeof(LimitTable).GetProperty(setting + "Min").SetValue(limits, notSupported ? 255 : InDisplayUnits(setting, min));
                    typeof(LimitTable).GetProperty(setting + "Max").SetValue(limits, notSupported ? 255 : InDisplayUnits(setting, max));
                }
                // The pair index advances even when the data ran out, although by then no later
                // pair can fit either.
                pair++;
            }
            return limits;
        }

        /// <summary>
        /// The classification request: 0xF9, product release, hardware class, firmware type and number locks,
        /// customer code (high, low), hardware release (low, high), device serial number (3..0).
        /// </summary>
        public static byte[] BuildClassification(PortalDevice portalDevice, Product product)
        {
            // This returns null instead of a partial request when either input is missing.
            if (portalDevice == null || product == null)
            {
                return null;
            }

            // When the flag is set, the customer code bytes are sent as 0, 0 whatever CustomerCode
            // holds.
            int customerCode = portalDevice.ForceCustomerCodeZero ? 0 : portalDevice.CustomerCode;
            // The result is 13 bytes. The customer code goes high byte first, while the hardware
            // release goes low byte first: 0x0102 is sent as 0x02, 0x01. Each value keeps only its
            // low 8 bits.
            return new byte[]
            {
                ClassificationCode,
                (byte)portalDevice.DeviceTypeID,
                (byte)portalDevice.HardwareClassTypeID,
                (byte)portalDevice.FirmwareTypeLocked,
                (byte)portalDevice.FirmwareNumberLocked,
                (byte)(customerCode >> 8),
                (byte)customerCode,
                (byte)portalDevice.HardwareReleaseTypeID,
                (byte)(portalDevice.HardwareReleaseTypeID >> 8),
                product.DeviceSerialNumber3,
                product.DeviceSerialNumber2,
                product.DeviceSerialNumber1,
                product.DeviceSerialNumber0,
            };
        }

        /// <summary>
        /// The product table from the text of a map file: the 49 characters inside &lt;product&gt;.
        /// </summary>
        public static byte[] ReadProductDataFromFile(string fileContents)
        {
            // This returns null when the text or the tag is missing.
            return ReadTaggedTable(fileContents, "product", ProductTableLength);
        }

        /// <summary>
        /// The setup table from the text of a map file: the 1794 characters inside &lt;setup&gt;.
        /// </summary>
        public static byte[] ReadSetupDataFromFile(string fileContents)
        {
            return ReadTaggedTable(fileContents, "setup", SetupTableLength);
        }

        /// <summary>
        /// Writes the name of the driver output a pin index stands for into the label (hidden when no pin is assigned).
        /// </summary>
        public static void DetermeGPDriverOutput(int pinIndex, Label label)
        {
            // For example, pin 3 gives a visible "GP Output 3". Zero or a negative index gives
            // empty, hidden text.
            label.Text = pinIndex > 0 ? "GP Output " + pinIndex : "";
            label.IsVisible = pinIndex > 0;
        }

        /// <summary>
        /// GetProperty(string) finds public properties only and returns null when the name does not
        /// match.
        /// </summary>
        private static PropertyInfo SetupProperty(string name)
        {
            return typeof(SetupTable).GetProperty(name);
        }

        private static double InDisplayUnits(string setting, byte raw)
        {
            // The checks run in order, so a name in more than one list takes the first match. For
            // example, NormalRPMLimit raw 65 gives 6500.
            if (Array.IndexOf(RpmSettings, setting) >= 0)
            {
                return raw * 100;
            }
            if (Array.IndexOf(TenthSettings, setting) >= 0)
            {
                // For example, MaxInjectionTime raw 25 gives 2.5.
                return raw / 10.0;
            }
            if (Array.IndexOf(HundredthSettings, setting) >= 0)
            {
                return raw / 100.0;
            }
            // The ordinal, case-sensitive match takes INJ1TrimValue..INJ8TrimValue but not
            // InjectorRatio or InjectionType. Raw 5 gives 2.5.
            if (setting.StartsWith("INJ", StringComparison.Ordinal))
            {
                return raw / 2.0;
            }
            switch (setting)
            {
                case "FlatShiftDelay": return raw * 2;
                // For example, raw 130 gives 90 and raw 0 gives -40.
                case "HighTemperatureLimit": return raw - 40;
                default: return raw;
            }
        }

        private static string ReadText(byte[] data, int offset, int length)
        {
            // The search stays within the field. With no NUL, all length bytes are read; with a
            // NUL at offset + 6, six characters are read.
            int end = Array.IndexOf(data, (byte)0, offset, length);
            return Encoding.Latin1.GetString(data, offset, (end < 0 ? offset + length : end) - offset);
        }

        private static void WriteText(byte[] data, int offset, int length, string text)
        {
            // Null text writes nothing. No terminator is added, so the bytes after the text keep
            // what the array already held.
            byte[] bytes = Encoding.Latin1.GetBytes(text ?? "");
            Array.Copy(bytes, 0, data, offset, Math.Min(bytes.Length, length));
        }

        private static string SerialText(byte[] data, int offset)
        {
            // For example, bytes 1, 23, 200, 5 give "001 023 200 005".
            return data[offset].ToString("D3") + " " + data[offset + 1].ToString("D3") + " " + data[offset + 2].ToString("D3") + " " + data[offset + 3].ToString("D3");
        }

        // The table is stored one character a byte (Windows-1252) and may itself contain '<', so its known length decides
        // where it ends; the closing tag is the fallback for a table of another length.
        private static byte[] ReadTaggedTable(string text, string tag, int length)
        {
            if (text == null)
            {
                return null;
            }
            string open = "<" + tag + ">";
            string close = "</" + tag + ">";
            // Only the first opening tag counts.
            int start = text.IndexOf(open, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            start += open.Length;

            // For example, with "<setup>" ending at index 17, the closing tag is expected at 17 +
            // 1794 = 1811.
            int end = start + length;
            // The length test comes first so the compare never reads past the end of the text.
            if (end + close.Length > text.Length || string.CompareOrdinal(text, end, close, 0, close.Length) != 0)
            {
                // The fallback takes the first closing tag after the opening tag, so the result
                // can be longer or shorter than length.
                end = text.IndexOf(close, start, StringComparison.Ordinal);
                if (end < 0)
                {
                    return null;
                }
            }
            // Each character becomes one Windows-1252 byte, the form the map file stores.
            return Encoding.GetEncoding(1252).GetBytes(text.Substring(start, end - start));
        }
    }
}
