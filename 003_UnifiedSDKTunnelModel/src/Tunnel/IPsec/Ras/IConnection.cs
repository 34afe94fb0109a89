using System;
using System.Net;
using System.Threading.Tasks;


namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    /// <summary>
    /// An active remote-access connection. Handle is the same type that IConnectionWatcher.Watch
    /// accepts.
    /// </summary>
    internal interface IConnection
    {
        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <value>The handle.</value>
        ConnectionHandle Handle { get; }
        /// <summary>
        /// Gets the correlation id.
        /// </summary>
        /// <value>The correlation id.</value>
        Guid CorrelationId { get; }
        /// <summary>
        /// Gets the entry id.
        /// </summary>
        /// <value>The entry id.</value>
        Guid EntryId { get; }
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        string DeviceName { get; }
        /// <summary>
        /// Gets the local end point.
        /// </summary>
        /// <value>The local end point.</value>
        IPAddress LocalEndPoint { get; }
        /// <summary>
        /// Gets the remote end point.
        /// </summary>
        /// <value>The remote end point.</value>
        IPAddress RemoteEndPoint { get; }

        /// <summary>
        /// Gets the connection statistics.
        /// </summary>
        /// <returns>ConnectionStatistics.</returns>
        ConnectionStatistics GetConnectionStatistics();
        
        /// <summary>
        /// Disconnects the connection asynchronously. The returned task completes when the call
        /// finishes.
        /// </summary>
        Task HangUp();
    }
}
