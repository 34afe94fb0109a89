namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra;

/// <summary>
/// Enum for available log levels in Hydra.
/// </summary>
public enum HydraLogLevel
{
    /// <summary>
    /// Turn logging off.
    /// </summary>
    Off,

    /// <summary>
    /// Logging for tracing.
    /// </summary>
    Trace,

    /// <summary>
    /// Logging for debugging.
    /// </summary>
    Debug,

    /// <summary>
    /// Logging for informational.
    /// </summary>
    Info,

    /// <summary>
    /// Logging for warnings.
    /// </summary>
    Warning,

    /// <summary>
    /// Logging for errors.
    /// </summary>
    Error,

    /// <summary>
    /// Logging for fatal errors.
    /// </summary>
    Fatal
}
