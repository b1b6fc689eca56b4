/*
 * Names product release indexes that Product.ProductReleaseID can report. The values are not
 * contiguous: 7 to 10, 12 and 13 have no name here, so code reading this field must handle unnamed
 * values.
 */
namespace MyApp.Helpers
{
    /// <summary>
    /// Product release indexes a device reports in its ID table (Product.ProductReleaseID).
    /// </summary>
    public static class ReleaseIndexValue
    {
        public const short UNINITIALISED_RELEASE_INDEX_VALUE = 0;
        public const short LIN_HYBRID = 1;
        public const short LIN_UNIVERSAL_OBD = 2;
        public const short LIN_CAM_CONTROL = 3;
        public const short DRV_ETC_V1_0 = 4;
        public const short ECU_SIMULATOR = 5;
        public const short DRV_TURBO_ACTUATOR_V1_0 = 6;
        public const short ECU_WIFI_COMMUNICATION_CONTROLLER = 11;
        public const short LIN_PHEV = 14;
        public const short LIN_UNIVERSAL_OBD_V2 = 15;
    }
}
