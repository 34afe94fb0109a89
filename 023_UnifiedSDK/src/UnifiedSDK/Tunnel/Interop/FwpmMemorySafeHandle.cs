using System;
using System.Runtime.InteropServices;
using System.Security;
using UnifiedSDK.Tunnel.Model.WfpInterop;
namespace UnifiedSDK.Tunnel.Interop
{
    /// <summary>
    ///     Class  which inherits from SafeHanddle and handles the act of cleaning the memory if it needs to be done
    /// </summary>
    [SecurityCritical]
    internal sealed class FwpmMemorySafeHandle : SafeHandle
    {
        /// <summary>
        /// Starts with a zero handle and owns it, so the release runs only after native code fills
        /// the handle in.
        /// </summary>
        public FwpmMemorySafeHandle() : base(IntPtr.Zero, true)
        {
        }

        public override bool IsInvalid => IsClosed || handle == IntPtr.Zero;


        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // Filtering-platform allocations must go back through its own free call; zeroing
            // afterwards keeps a later release from freeing twice.
            UnsafeNativeMethods.FwpmFreeMemory0(ref handle);
            handle = IntPtr.Zero;
            return true;
        }
    }
}
