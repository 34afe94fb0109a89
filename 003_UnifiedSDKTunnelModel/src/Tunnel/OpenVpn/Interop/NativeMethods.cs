/*
 * Declares native entry points for process control: kernel32 calls to create a job object,
 * configure it, assign a process to it and close its handle, plus libc kill with SIGTERM for use
 * off Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.Interop
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateJobObject(IntPtr lpJobAttributes, string lpName);

        [DllImport("kernel32.dll")]
        internal static extern bool SetInformationJobObject(IntPtr hJob, SystemProcessJob.JobObjectInfoType infoType, IntPtr lpJobObjectInfo, uint cbJobObjectInfoLength);

        /// <summary>
        /// Only this import and kill set SetLastError, so Marshal.GetLastWin32Error reports a
        /// meaningful code only after one of them fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool AssignProcessToJobObject(System.IntPtr job, System.IntPtr process);

        [DllImport("Kernel32")]
        internal static extern bool CloseHandle(IntPtr handle);

        internal const int SIGTERM = 15;

        /// <summary>
        /// libc kill(2): sends a signal to a process, off Windows.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        internal static extern int kill(int pid, int sig);
    }
}
