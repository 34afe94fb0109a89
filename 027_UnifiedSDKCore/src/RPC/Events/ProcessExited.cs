using System;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents a <c>RPC.Event.ProcessExited</c> event.
/// </summary>
[Serializable]
public class ProcessExited
{
    /// <summary>
    /// Creates a new instance of <see cref="ProcessExited"/>.
    /// </summary>
    public ProcessExited()
    {

    }

    /// <summary>
    /// Creates a new instance of <see cref="ProcessExited"/>.
    /// </summary>
    /// <param name="exitCode"></param>
    public ProcessExited(int exitCode)
    {
        // The code is kept as given; zero and negative values are stored unchanged.
        ExitCode = exitCode;
    }

    /// <summary>
    /// Tunneler process exit code.
    /// </summary>
    public int ExitCode { get; set; }
}
