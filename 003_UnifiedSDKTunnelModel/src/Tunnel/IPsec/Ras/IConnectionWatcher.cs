/*
 * Disposable watcher: Watch takes a connection handle, and outcomes arrive through the Connected,
 * Disconnected and Error events.
 */
using System;
using System.IO;


namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    internal interface IConnectionWatcher: IDisposable
    {
        event EventHandler<ConnectionEventArgs> Connected;
        event EventHandler Disconnected;
        event EventHandler<ErrorEventArgs> Error;
        void Watch(ConnectionHandle connectionHandle);
    }
}
