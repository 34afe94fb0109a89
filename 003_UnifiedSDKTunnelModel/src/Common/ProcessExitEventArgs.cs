using System;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Event data for the exit of a process.
/// </summary>
public class ProcessExitEventArgs : EventArgs
{
    /// <summary>
    /// The code is stored exactly as the process reported it.
    /// </summary>
    internal ProcessExitEventArgs(int exitCode)
    {
        ExitCode = exitCode;
    }

    /// <summary>
    /// Gets the value that the associated process specified when it
    /// terminated.
    /// </summary>
    public int ExitCode { get; }
}
