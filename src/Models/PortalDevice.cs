/*
 * Plain data holder for one device record: its ID, current and old serial numbers, type and status
 * codes, linked company IDs per supply tier, and flags for tests and handling. It has no logic, so
 * every member keeps its type default until set.
 */
namespace MyApp.Models
{
    public class PortalDevice
    {
        public int DeviceID { get; set; }
        public string SerialNo { get; set; }
        /// <summary>
        /// A second serial string held beside SerialNo; both are null until assigned.
        /// </summary>
        public string OldSerialNo { get; set; }
        public short DeviceTypeID { get; set; }
        public short HardwareClassTypeID { get; set; }
        public short DeviceStatusTypeID { get; set; }
        public int ManufacturerCompanyID { get; set; }
        public int WholesalerCompanyID { get; set; }
        public int DistributorCompanyID { get; set; }
        public int DealerCompanyID { get; set; }
        public bool Blacklisted { get; set; }
        public bool TestOneCompleted { get; set; }
        public bool TestTwoCompleted { get; set; }
        public bool Serialised { get; set; }
        public bool Classified { get; set; }
        public short FirmwareTypeLocked { get; set; }
        public short FirmwareNumberLocked { get; set; }
        public int PendingAllocationID { get; set; }
        public short CustomerCode { get; set; }
        public bool Deleted { get; set; }
        public short HardwareReleaseTypeID { get; set; }
        public bool ForceCustomerCodeZero { get; set; }
        public bool ForceAllowClassification { get; set; }
        public bool MobileCapable { get; set; }
    }
}
