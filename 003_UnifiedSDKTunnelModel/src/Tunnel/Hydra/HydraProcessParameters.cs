/*
 * Immutable value carrying a launched process together with the named ready event used to wait for
 * it; every property is fixed by the constructor.
 */
using System.Diagnostics;
using static System.IntPtr;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra;

internal readonly struct HydraProcessParameters
{
    /// <summary>
    /// Use when no native process handle is available; ProcessHandle is then IntPtr.Zero, so
    /// callers must treat zero as absent.
    /// </summary>
    internal HydraProcessParameters(string readyEventName, EventWaitHandle readyEventWaitHandle, Process process, string executable)
    : this(readyEventName, readyEventWaitHandle, process, executable, Zero)
    {
    }

    internal HydraProcessParameters(string readyEventName, EventWaitHandle readyEventWaitHandle, Process process, string executable, nint processHandle)
    {
        ReadyEventName = readyEventName;
        ReadyEventWaitHandle = readyEventWaitHandle;
        Process = process;
        Executable = executable;
        ProcessHandle = processHandle;
    }

    internal string ReadyEventName { get; }

    internal EventWaitHandle ReadyEventWaitHandle { get; }

    internal Process Process { get; }

    internal string Executable { get; }

    internal nint ProcessHandle { get; }
}
