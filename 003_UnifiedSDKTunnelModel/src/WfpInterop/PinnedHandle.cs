/*
 * Pins a managed object so its address stays fixed while native code reads it, and exposes that
 * address. The pin is released through a GCUnsafe registration keyed by the address. Dispose
 * disposes the registration, which calls Clean to free the GCHandle, and the registry frees any
 * pins still held when it is itself disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class PinnedHandle : IDisposable
{
    private readonly IntPtr handle;

    private readonly GCHandle gc;

    private readonly IDisposable finalizer;

    private bool disposed;

    internal PinnedHandle(object data)
    {
        this.gc = GCHandle.Alloc(data, GCHandleType.Pinned);
        this.handle = this.gc.AddrOfPinnedObject();
        // Pinning the same object twice yields the same address, so the second registration
        // throws.
        this.finalizer = GCUnsafe.Register(this.Handle, dx => this.Clean(dx));
    }

    internal IntPtr Handle
    {
        get
        {
            if (!this.disposed)
            {
                return this.handle;
            }

            throw new ObjectDisposedException(nameof(PinnedHandle));
        }
    }

    public void Dispose()
    {
        if (!this.disposed)
        {
            this.finalizer.Dispose();
            this.disposed = true;
        }
    }

    private void Clean(IntPtr ptr)
    {
        this.gc.Free();
    }
}
