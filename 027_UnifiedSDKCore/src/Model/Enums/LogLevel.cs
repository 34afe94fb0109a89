namespace UnifiedSDK.Core.Model.Enums
{
    /// <summary>
    /// Levels rise from Trace = 0 to None = 6, so a threshold check like level &gt;= minimum works.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Trace is below Debug, even though the Debug comment calls Debug the lowest level.
        /// </summary>
        Trace = 0,
        
        /// <summary>
        ///  For debugging - designates fine-grained informational events that are most useful to debug - lowest level - within application / default.
        /// </summary>
        Debug,
        
        /// <summary>
        /// For informational messages
        /// </summary>
        Information,
        
        /// <summary>
        /// Highlight when miss expectation, but can handle
        /// </summary>
        Warning,
        
        /// <summary>
        /// Designates error events that might still allow the application to continue running
        /// </summary>
        Error,
        
        /// <summary>
        /// All fatal error
        /// </summary>
        Critical,
        
        /// <summary>
        /// To define no-logs - highest
        /// </summary>
        None
    }
}
