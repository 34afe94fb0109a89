/*
 * Imports Win32 CancelIo to cancel this thread's pending I/O on a pipe handle.
 */
using System.Runtime.InteropServices;

namespace UnifiedSDK.Core.Model
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        internal static extern bool CancelIo(Microsoft.Win32.SafeHandles.SafePipeHandle handle);
    }
}
