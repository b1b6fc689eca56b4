namespace MyApp.Helpers
{
    /// <summary>
    /// Defines the severity levels for real-time device errors.
    /// </summary>
    public enum RealTimeErrorType : int
    {
        /// <summary>
        /// Error condition.
        /// </summary>
        Error = 0,
        
        /// <summary>
        /// Warning condition.
        /// </summary>
        Warning = 1,
        
        /// <summary>
        /// Informational message about device status.
        /// </summary>
        Information = 2
    }
}
