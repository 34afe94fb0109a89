/*
 * Wraps a Windows process handle as a WaitHandle, so a process can be waited on and queried
 * through native calls. Each instance holds its own duplicate of the source handle, made by
 * AssignHandle with DuplicateHandle. Disposing an instance therefore never closes the caller's
 * handle, and the caller closing theirs does not invalidate the instance.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using UnsafeNativeMethods = UnifiedSDK.Tunnel.Model.Interop.UnsafeNativeMethods;
using Win32Error = UnifiedSDK.Tunnel.Model.Interop.Win32Error;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Interop
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", Justification = "Pinvoke")]
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Process handle suffice is intentional")]
    internal sealed class ProcessHandle : WaitHandle
    {
        /// <summary>
        /// DUPLICATE_SAME_ACCESS: the duplicate gets the source's access rights, and the access
        /// mask passed to DuplicateHandle is ignored.
        /// </summary>
        private const uint DuplicateSameAccess = 2;
        private const int MaxPath = 260;

        private ProcessHandle() { }

        public bool IsClosedOrInvalid => SafeWaitHandle.IsClosed || SafeWaitHandle.IsInvalid;

        /// <summary>
        /// The clone owns a separate duplicate. If duplication fails, the half-built clone is
        /// disposed before the error is rethrown.
        /// </summary>
        public ProcessHandle Clone()
        {
            ProcessHandle clone = new ProcessHandle();
            try
            {
                clone.AssignHandle(SafeWaitHandle);
                return clone;
            }
            catch
            {
                clone.Dispose();
                throw;
            }
        }

        internal static ProcessHandle FromProcess(Process process)
        {
            return FromHandle(process.Handle);
        }

        internal static ProcessHandle FromHandle(IntPtr processHandle)
        {
            // ownsHandle is false so that disposing this temporary wrapper leaves the caller's raw
            // handle open; only the duplicate is kept.
            using (SafeWaitHandle sourceHandle = new SafeWaitHandle(processHandle, ownsHandle: false))
            {
                ProcessHandle handle = new ProcessHandle();
                try
                {
                    handle.AssignHandle(sourceHandle);
                }
                catch
                {
                    handle.Dispose();
                    throw;
                }

                return handle;
            }
        }

        internal void Terminate(int exitCode)
        {
            // The exit code is reinterpreted, not range-checked: -1 becomes 0xFFFFFFFF.
            bool result = UnsafeNativeMethods.TerminateProcess(SafeWaitHandle, unchecked((uint)exitCode));
            if (!result)
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
        }

        internal int QueryExitCode()
        {
            bool result = UnsafeNativeMethods.GetExitCodeProcess(SafeWaitHandle, out uint exitCode);
            if (!result)
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            // Reverses the unsigned cast, so 0xFFFFFFFF reads back as -1.
            return unchecked((int)exitCode);
        }

        internal int QueryId()
        {
            // GetProcessId reports failure as 0 rather than through an exception, so a 0 result
            // means the query failed.
            uint result = UnsafeNativeMethods.GetProcessId(SafeWaitHandle);
            return unchecked((int)result);
        }

        internal bool TryQueryFullImageName(out string fullImageName)
        {
            // MAX_PATH characters are tried first. On ERROR_INSUFFICIENT_BUFFER the capacity the
            // call reported is applied and the query is retried once.
            uint capacity = (uint)MaxPath;
            StringBuilder buffer = new StringBuilder((int)capacity);
            bool result = UnsafeNativeMethods.QueryFullProcessImageName(SafeWaitHandle, 0, buffer, ref capacity);
            if (!result && new Win32Error(Marshal.GetLastWin32Error()) == Win32Error.ERROR_INSUFFICIENT_BUFFER)
            {
                buffer.Capacity = (int)capacity;
                result = UnsafeNativeMethods.QueryFullProcessImageName(SafeWaitHandle, 0, buffer, ref capacity);
            }

            // On failure the out value is the placeholder "unavailable", and the bool result tells
            // callers not to trust it.
            fullImageName = result ? buffer.ToString() : "unavailable";
            return result;
        }

        internal string QueryFullImageName()
        {
            bool result = TryQueryFullImageName(out string fullImageName);
            if (!result)
            {
                // The error code still comes from the failed native query inside
                // TryQueryFullImageName.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            return fullImageName;
        }

        internal void AssignHandle(SafeHandle handle)
        {
            // GetCurrentProcess returns a pseudo-handle, so the duplicate is created in, and owned
            // by, this same process.
            HandleRef currentProcHandle = new HandleRef(this, UnsafeNativeMethods.GetCurrentProcess());

            // Desired access 0 is ignored because DuplicateSameAccess copies the source rights.
            // false makes the duplicate non-inheritable by child processes.
            bool result = UnsafeNativeMethods.DuplicateHandle(currentProcHandle, handle, currentProcHandle, out SafeWaitHandle safeHandle, 0, false, DuplicateSameAccess);
            if (!result)
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            SafeWaitHandle = safeHandle;
        }
    }
}
