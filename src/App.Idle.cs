namespace MyApp
{
    // The idle settings IdleControlPage writes: the three-part write's first byte (setup table, 0xE6), the setup
    // registers (the same MainPage's limit checks write) and the idle valve types of register 58.
    public partial class App
    {
        /// <summary>
        /// 0xE6 is the first byte of the three-part write and selects the setup table that the
        /// MS3Table2 registers belong to.
        /// </summary>
        public enum Megasquirt3Table1 : byte
        {
            Table2 = 0xE6
        }

        public enum MS3Table2 : byte
        {
            ActiveTPS = 17,
            IdleControlTargetRPM = 35,
            IdleControlStartOpeningPercentage = 36,
            IdleControlOpenResponseTime = 53,
            IdleControlCloseResponseTime = 54,
            MinCloseDutyCycle = 55,
            MaxOpenDutyCycle = 56,
            /// <summary>
            /// Holds an ETBCIdleControlType value, and LimitTable bounds it to 0 through 3.
            /// </summary>
            IdleControlType = 58
        }

        /// <summary>
        /// Keep these values within 0 to 3 unless LimitTable.IdleControlTypeMax is raised along
        /// with them.
        /// </summary>
        public enum ETBCIdleControlType : short
        {
            IAC_NOT_USED = 0,
            IAC_SINGLE_BIPOLAR = 1,
            IAC_DUAL_BIPOLAR = 2,
            IAC_STEPPER = 3
        }
    }
}
