using System;
using MyApp.Helpers;

namespace MyApp.Models
{
    /// <summary>
    /// A write waiting in the command queue for the connection thread to send.
    /// </summary>
    public class DeviceCommand
    {
        public DeviceCommand(DeviceCommandType type, byte[] commandData)
        {
            Type = type;
            CommandData = commandData;
            // A fresh Guid per instance tells apart two queued commands that carry identical
            // bytes.
            Reference = Guid.NewGuid();
            AddedDate = DateTime.Now;
        }

        public DeviceCommandType Type { get; }
        public byte[] CommandData { get; }
        public Guid Reference { get; }
        public DateTime AddedDate { get; }
        /// <summary>
        /// Starts at 0 and is the only member that can change after construction.
        /// </summary>
        public int Tries { get; set; }
    }
}
