// Stand-in for the kernel32 job object the OpenVPN process runs in (CreateJobObject with
// JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE, AssignProcessToJobObject, CloseHandle): keeps the processes
// assigned to it and terminates those still running when the job is closed.
using Microsoft.Win32.SafeHandles;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn;

internal sealed class SystemProcessJob : IDisposable
{
    private readonly List<IntPtr> processes = new();
    private bool disposed;

    internal enum JobObjectInfoType
    {
        ExtendedLimitInformation = 9,
    }

    internal bool AddProcess(IntPtr processHandle)
    {
        lock (processes)
        {
            if (disposed || processHandle == IntPtr.Zero)
                return false;
            processes.Add(processHandle);
            return true;
        }
    }

    public void Dispose()
    {
        lock (processes)
        {
            if (disposed)
                return;
            foreach (var process in processes)
            {
                using var handle = new SafeWaitHandle(process, ownsHandle: false);
                UnsafeNativeMethods.TerminateProcess(handle, 0);
            }

            processes.Clear();
            disposed = true;
        }
    }
}
