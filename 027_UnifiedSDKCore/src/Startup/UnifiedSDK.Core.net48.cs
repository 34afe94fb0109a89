/*
 * Holds a startup entry point with an empty body and a Win32 import for cancelling pipe I/O.
 */
namespace UnifiedSDK.Core.Startup
{
    internal class Initializer
    {
        private static bool initialized;

        internal static void Initialize()
        {
        }
    }
}

namespace UnifiedSDK.Core.Native
{
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        /// <summary>
        /// CancelIo cancels only the pending I/O that the calling thread issued on this handle.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CancelIo")]
        internal static extern bool CancelIo(Microsoft.Win32.SafeHandles.SafePipeHandle handle);
    }
}
