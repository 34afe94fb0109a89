// Stand-in for a kernel32 job object (CreateJobObject, SetInformationJobObject with
// JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE, AssignProcessToJobObject): keeps the processes assigned to it
// and, when kill-on-close is set, terminates them when the job is closed.
using Microsoft.Win32.SafeHandles;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Interop;

internal sealed class JobObjectWaitHandle : WaitHandle
{
    private readonly List<ProcessHandle> processes = new();
    private bool killOnClose;

    private JobObjectWaitHandle()
    {
    }

    internal static JobObjectWaitHandle Create() => new();

    internal JobObjectWaitHandle KillProcessesOnClose()
    {
        killOnClose = true;
        return this;
    }

    internal void AssignProcess(ProcessHandle process)
    {
        lock (processes)
        {
            if (process.IsClosedOrInvalid)
                throw new UnauthorizedAccessException("The process handle is closed.");
            processes.Add(process.Clone());
        }
    }

    protected override void Dispose(bool explicitDisposing)
    {
        lock (processes)
        {
            foreach (var process in processes)
            {
                if (killOnClose && !process.WaitOne(0))
                    UnsafeNativeMethods.TerminateProcess(process.SafeWaitHandle, 1);
                process.Dispose();
            }

            processes.Clear();
        }

        base.Dispose(explicitDisposing);
    }
}
