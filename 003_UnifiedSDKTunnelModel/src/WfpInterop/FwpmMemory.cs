/*
 * Owns one block of memory returned by the Windows Filtering Platform management API and frees it
 * through FwpmFreeMemory0 once. The free runs from Dispose or, if Dispose is never called, from
 * the finalizer.
 */
using System;
using System.Reflection;
using System.Security;

namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    [SecurityCritical]
    internal sealed partial class FwpmMemory : IDisposable
    {
        IntPtr handle;
        bool disposedValue = false;

        internal FwpmMemory(IntPtr handle)
        {
            // Rejected so that a live instance never starts with the zero value that Handle treats
            // as disposed.
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentException("Handle cannot be Zero");
            }

            this.handle = handle;
        }

        ~FwpmMemory()
        {
            Dispose(false);
        }

        public bool IsInvalid => handle == IntPtr.Zero;

        public IntPtr Handle
        {
            get
            {
                if (!(handle == IntPtr.Zero))
                {
                    return handle;
                }
                else
                {
                    throw new ObjectDisposedException("FwpmMemory");
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The disposing flag is not consulted because only unmanaged memory is held.
            // disposedValue keeps a second call from freeing again, and the SuppressFinalize in
            // Dispose stops the finalizer after an explicit call.
            if (!disposedValue)
            {
                UnsafeNativeMethods.FwpmFreeMemory0(ref handle);
                disposedValue = true;
            }
        }
    }
}
