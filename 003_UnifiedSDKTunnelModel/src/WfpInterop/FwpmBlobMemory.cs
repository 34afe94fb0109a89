/*
 * Copies a managed byte array into unmanaged memory and wraps it in a native record holding a size
 * and a pointer, so the record's address can be passed to native calls as a byte blob. The
 * constructor makes two allocations: the data buffer, and the record that points at it. Handle
 * returns the record's address until disposal. Dispose, or the finalizer, reads the record back to
 * find and free the data buffer, then frees the record itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using UnifiedSDK.Core.Properties;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

[SecurityCritical]
[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
[Obfuscation(Exclude = true, ApplyToMembers = true)]
internal sealed class FwpmBlobMemory : IDisposable
{
    private IntPtr handle;

    private bool disposedValue;

    /// <summary>
    /// For a 16-byte array, the record holds Size 16 and DataPtr pointing to a 16-byte copy. A null
    /// array throws NullReferenceException at data.Length.
    /// </summary>
    internal FwpmBlobMemory(byte[] data)
    {
        var dataPtr = Marshal.AllocHGlobal(data.Length);

        Marshal.Copy(data, 0, dataPtr, data.Length);

        var dataHolder = new WfpByteBlob { Size = data.Length, DataPtr = dataPtr };

        var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<WfpByteBlob>());

        Marshal.StructureToPtr(
            structure: dataHolder,
            ptr: ptr,
            fDeleteOld: false);

        handle = ptr;
    }

    ~FwpmBlobMemory()
    {
        Dispose(false);
    }

    public bool IsInvalid => handle == IntPtr.Zero;

    public IntPtr Handle
    {
        get
        {
            if (handle != IntPtr.Zero)
            {
                return handle;
            }

            // Throws once Dispose has zeroed the handle, so a freed record address is never handed
            // out.
            throw new ObjectDisposedException(nameof(FwpmBlobMemory));
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    [SecurityCritical]
    private void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (handle != IntPtr.Zero)
            {
                // The data pointer is stored only inside the record, so it has to be read back
                // before the record is freed.
                var data = Marshal.PtrToStructure<WfpByteBlob>(handle);
                if (data.DataPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(data.DataPtr);
                }

                Marshal.FreeHGlobal(handle);
                // Zeroing the handle is what IsInvalid and Handle use to detect disposal.
                handle = IntPtr.Zero;
            }

            disposedValue = true;
        }
    }

    /// <summary>
    /// The layout mirrors the native byte blob: a 32-bit size followed by the data pointer.
    /// </summary>
    internal struct WfpByteBlob
    {
        public int Size;
        public IntPtr DataPtr;
    }
}
