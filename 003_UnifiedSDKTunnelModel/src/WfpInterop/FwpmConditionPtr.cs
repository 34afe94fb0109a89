/*
 * Owns one unmanaged block sized for a given number of native filter condition structs, which is
 * filled in and passed as a filter's condition array. Freeing goes through GCUnsafe: the
 * constructor registers the block with Marshal.FreeHGlobal, and Dispose or the finalizer releases
 * that registration, which frees the block.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using UnifiedSDK.Core.Properties;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class FwpmConditionPtr : IDisposable
{
    private readonly IntPtr handle;

    private readonly IDisposable finalizer;

    private bool disposedValue;

    /// <summary>
    /// A count of 3 reserves three contiguous condition structs. A count of zero or less throws
    /// before anything is allocated.
    /// </summary>
    internal FwpmConditionPtr(int count)
    {
        if (count <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count), ErrorMessages.NumberOfConditionsMustBeGreaterThanZero);
        }

        this.Count = count;
        this.handle = Marshal.AllocHGlobal(Marshal.SizeOf<UnsafeNativeMethods.FwpmFilterCondition0>() * this.Count);
        this.finalizer = GCUnsafe.Register(this.handle, Marshal.FreeHGlobal);
    }

    ~FwpmConditionPtr()
    {
        this.Dispose(false);
    }

    internal int Count { get; }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns the raw address without any checks, so it must not be used after Dispose.
    /// </summary>
    internal IntPtr DangerousGetHandle()
    {
        return this.handle;
    }

    private void Dispose(bool disposing)
    {
        if (!this.disposedValue)
        {
            this.finalizer?.Dispose();
            this.disposedValue = true;
        }
    }
}
