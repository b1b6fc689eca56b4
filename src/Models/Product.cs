/*
 * Data holder for one product unit: release, firmware and protocol numbers, customer bytes, serial
 * and random codes each split across four byte fields, and Calculated fields holding combined
 * values. It has no logic, so nothing here keeps these fields consistent with one another.
 */
namespace MyApp.Models
{
    public class Product
    {
        public short HardwareReleaseLowID { get; set; }
        public short HardwareReleaseHighID { get; set; }
        public short ProductReleaseID { get; set; }
        public short Credits { get; set; }
        public short FirmwareTypeLocked { get; set; }
        public short FirmwareNumberLocked { get; set; }
        public short DeviceHardwareStatus { get; set; }
        public short FirmwareProgramNo { get; set; }
        public short SoftwareVersion { get; set; }
        public int ProtocolVersion { get; set; }
        public short FirmwareVersion { get; set; }
        public short CustomerHighByte { get; set; }
        public short CustomerLowByte { get; set; }
        /// <summary>
        /// The device serial is spread over four bytes numbered 3 down to 0; no member joins them,
        /// so anything reading the serial must combine them itself.
        /// </summary>
        public byte DeviceSerialNumber3 { get; set; }
        public byte DeviceSerialNumber2 { get; set; }
        public byte DeviceSerialNumber1 { get; set; }
        public byte DeviceSerialNumber0 { get; set; }
        public byte BoardSerialNumber3 { get; set; }
        public byte BoardSerialNumber2 { get; set; }
        public byte BoardSerialNumber1 { get; set; }
        public byte BoardSerialNumber0 { get; set; }
        public short SponsorCounter { get; set; }
        public short StartStatus { get; set; }
        /// <summary>
        /// Like the serials, the random code is split into four single bytes with no combined form
        /// here.
        /// </summary>
        public byte RandomCode3 { get; set; }
        public byte RandomCode2 { get; set; }
        public byte RandomCode1 { get; set; }
        public byte RandomCode0 { get; set; }
        public byte DeviceFeatures { get; set; }
        /// <summary>
        /// FirmwareName starts null, unlike the three strings at the end.
        /// </summary>
        public string FirmwareName { get; set; }
        public int CalculatedCustomerCode { get; set; }
        public string CalculatedSerialNo { get; set; }
        public string CalculatedBoardSerialNo { get; set; }
        public int CalculatedHardwareReleaseID { get; set; }
        /// <summary>
        /// These three strings start non-null, so they can be read before any assignment; SWVersion
        /// starts as the text 000.00.
        /// </summary>
        public string SWDesignation { get; set; } = "";
        public string HWDesignation { get; set; } = "";
        public string SWVersion { get; set; } = "000.00";

    }
}
