namespace MyApp.Models
{
    /// <summary>
    /// A general purpose output: its driver pin, what drives it and the switching limits (raw bytes).
    /// </summary>
    public class GPOutput
    {
        public int PinIndex { get; set; }
        public short TypeID { get; set; }
        /// <summary>
        /// The raw byte limits are held as int, so nothing here caps them at 255.
        /// </summary>
        public int LowLimit { get; set; }
        public int HighLimit { get; set; }
    }
}
