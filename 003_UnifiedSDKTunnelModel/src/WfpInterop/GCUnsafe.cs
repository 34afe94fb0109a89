/*
 * Keeps a process-wide table that maps native addresses to cleanup actions, so unmanaged resources
 * are released either by their owner or, if still outstanding, when the single instance is
 * disposed or finalized. Register adds an entry and returns a disposable that runs the cleanup and
 * removes the entry. Dispose on the instance runs every remaining cleanup once, ignores their
 * exceptions, and clears the table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class GCUnsafe : IDisposable
{
    private static readonly GCUnsafe Instance = new GCUnsafe();

    private bool isDisposed;

    private readonly ConcurrentDictionary<IntPtr, Action<IntPtr>> disposeActions
        = new ConcurrentDictionary<IntPtr, Action<IntPtr>>();

    private readonly object lockObject = new();

    private GCUnsafe()
    {
    }

    ~GCUnsafe()
    {
        this.Dispose();
    }

    public void Dispose()
    {
        lock (lockObject)
        {
            if (!this.isDisposed)
            {
                foreach (var action in this.disposeActions)
                {
                    try
                    {
                        action.Value(action.Key);
                    }
                    catch
                    {
                    }
                }

                this.disposeActions.Clear();
                this.isDisposed = true;
            }
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Adapts a parameterless cleanup by discarding the address argument.
    /// </summary>
    internal static IDisposable Register(IntPtr handle, Action finalizer)
    {
        return Register(handle, (IntPtr handler) =>
        {
            finalizer();
        });
    }

    internal static IDisposable Register(IntPtr handle, Action<IntPtr> finalizer)
    {
        // Each address can be registered only once at a time. A second registration for the same
        // address throws until the first one is disposed.
        if (Instance.disposeActions.TryAdd(handle, finalizer))
        {
            return Disposable.Create(() =>
            {
                finalizer(handle);

                Instance.disposeActions.TryRemove(handle, out _);
            });
        }

        throw new ArgumentException("Finalizer already registered.");
    }
}
