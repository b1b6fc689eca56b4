namespace MyApp.Helpers
{
    /// <summary>
    /// Defines the types of commands that can be sent to a device.
    /// </summary>
    public enum DeviceCommandType : int
    {
        /// <summary>
        /// Three-part command protocol.
        /// </summary>
        ThreePart = 1,
        
        /// <summary>
        /// Graph WRITE command protocol.
        /// </summary>
        GraphWrite = 2
    }
}
