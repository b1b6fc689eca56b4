using System;

namespace MyApp.Models
{
    /// <summary>
    /// One logged real-time table (15 bytes) with the time it was received.
    /// </summary>
    public class DataLogEntry
    {
        public DataLogEntry(byte[] data)
        {
            // Stores the caller's array itself rather than a copy, and LogDate is local time at
            // construction.
            Data = data;
            LogDate = DateTime.Now;
        }

        public byte[] Data { get; }
        public DateTime LogDate { get; }
    }
}
