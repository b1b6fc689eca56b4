namespace MyApp.Models
{
    /// <summary>
    /// The portal's answer to a request that returns a number.
    /// </summary>
    public class IntResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// Value stays 0 unless it is set, so check Success before using it.
        /// </summary>
        public int Value { get; set; }
    }
}
