/*
 * Declares the interfaces behind RAS connection handling. A phonebook creates or looks up an
 * IEntry, which a dialer dials with a credential to get a RasHandle, reporting state changes as it
 * goes. A monitor then takes that same handle type and raises events for connection changes,
 * disconnects and errors. A provider lists active connections, each exposing its handle,
 * identifiers, endpoints, status and an asynchronous disconnect.
 */
namespace UnifiedSDK.Tunnel.Ras
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

    using UnifiedSDK;
    using UnifiedSDK.Tunnel.Model.Common;
    using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras;

    internal interface IRasConnectionMonitor : IDisposable
    {
        event EventHandler<RasConnectionEventArgs> ConnectionChanged;

        event EventHandler Disconnected;

        event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Accepts the same RasHandle type that Dial returns and IRasConnection.Handle exposes.
        /// </summary>
        void StartMonitoring(RasHandle handle);
    }

    internal interface IRasDialer : IDisposable
    {
        event ValueEventHandler<RasConnectionState> StateChanged;

        RasHandle Dial(
            IEntry entry,
            NetworkCredential credential);

        void Cancel();

        void Disconnect(CancellationToken cancellationToken);
    }

    internal interface IRasConnectionProvider
    {
        IEnumerable<IRasConnection> GetActiveConnections();
    }

    internal interface IRasConnection
    {
        RasHandle Handle { get; }

        Guid CorrelationId { get; }

        Guid EntryId { get; }

        string DeviceName { get; }

        IPAddress LocalEndPoint { get; }

        IPAddress RemoteEndPoint { get; }

        RasConnectionStatus GetConnectionStatus();

        Task DisconnectAsync();
    }

    internal interface IRasPhonebook
    {
        /// <summary>
        /// Returns the IEntry type that IRasDialer.Dial accepts.
        /// </summary>
        IEntry CreateEntry(string name, string deviceName, Uri serverAddress, bool overwrite);

        /// <summary>
        /// The bool result reports whether the entry out value was found.
        /// </summary>
        bool TryGetEntry(string name, out IEntry entry);

        void DeleteEntry(string name);
    }
}
