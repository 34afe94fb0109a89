/*
 * Base for handlers that each claim and process one line of management output: the dispatcher asks
 * CanHandle first, then calls Handle, and handlers report results through the Source dispatcher
 * they were built with.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers;

internal abstract class DataHandler : IDisposable
{
    private bool disposedValue;

    protected ManagementDataHandler Source { get; private set; }

    internal abstract bool CanHandle(string data);

    internal abstract void Handle(string data);

    internal DataHandler(ManagementDataHandler source)
    {
        Source = source;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only records disposal; derived classes can override to release their own resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }
}
