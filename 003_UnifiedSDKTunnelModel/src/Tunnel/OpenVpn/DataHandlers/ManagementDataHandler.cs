/*
 * Splits raw OpenVPN management-interface output into rows and sends each row to the first
 * registered handler that accepts it. Handlers call back into SetState, SetError,
 * SetConnectedServer or InvokeTrafficChanged, and these turn their results into the events this
 * class exposes. The class owns the handler instances and disposes them with itself. The quirk
 * object can replace the server address that handlers report.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Quirks;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers
{
    internal sealed class ManagementDataHandler : IDisposable
    {
        private readonly ILogger<ManagementDataHandler> logger;
        private readonly Quirk quirk;
        private readonly List<DataHandler> dataHandlers;
        private bool disposedValue;

        public ManagementDataHandler(ILoggerFactory loggerFactory, Quirk quirk)
        {
            logger = loggerFactory.CreateLogger<ManagementDataHandler>();
            this.quirk = quirk;

            // Order matters: the first handler whose CanHandle accepts a row wins, and the log
            // handler accepts everything, so it must stay last as the catch-all; a handler placed
            // after it would never be reached.
            dataHandlers =
            [
                new ManagementStateDataHandler(this, loggerFactory.CreateLogger<ManagementStateDataHandler>()),
                new ManagementTrafficDataHandler(this, loggerFactory.CreateLogger<ManagementTrafficDataHandler>()),
                new ManagementLogDataHandler(this, loggerFactory.CreateLogger<ManagementLogDataHandler>())
            ];
        }

        internal event EventHandler<StateChangedEventArgs> StateChanged;

        internal event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        internal event EventHandler<TrafficCountersEventArgs> TrafficChanged;

        internal event EventHandler<ConnectedToServerEventArgs> ConnectedToServer;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void ProcessRaw(string rawData)
        {
            // Empty pieces are dropped, so a trailing newline or blank lines cause no dispatch.
            var data = rawData.Split('\n').Where(s => !string.IsNullOrEmpty(s));

            foreach (var row in data)
            {
                TryHandleData(row);
            }
        }

        internal void SetError(OperationalError error, string errorMessage)
        {
            ErrorOccurred?.Invoke(this, new(error, errorMessage));
            // Raises both events, the error first; the state event carries the Unknown interface
            // index and repeats the error code and message.
            StateChanged?.Invoke(this, new(OperationalState.Error, (int)NetworkInterfaceIndex.Unknown, error, errorMessage));
        }

        internal void SetState(OperationalState state, int netInterfaceId)
        {
            StateChanged?.Invoke(this, new(state, netInterfaceId));
        }

        internal void SetConnectedServer(string serverIp)
        {
            ConnectedToServer?.Invoke(this, new(quirk.ConnectedServerIp?.Split(';').FirstOrDefault() ?? serverIp));
        }

        internal void InvokeTrafficChanged(TrafficCounters counters)
        {
            TrafficChanged?.Invoke(this, new(counters));
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The list is cleared after disposal, so a later ProcessRaw finds no handler
                    // and only logs an error for each row.
                    dataHandlers.ForEach(dataHandler => dataHandler.Dispose());
                    dataHandlers.Clear();
                }

                disposedValue = true;
            }
        }

        private void TryHandleData(string data)
        {
            // Handlers are tried in list order; while the catch-all log handler is present, some
            // handler always matches. An exception thrown by Handle propagates out of ProcessRaw
            // and skips the remaining rows.
            DataHandler dataHandler = dataHandlers.FirstOrDefault(h => h.CanHandle(data));

            if (dataHandler is not null)
            {
                dataHandler.Handle(data);
                return;
            }

            logger.LogError("Failed to find handler for management data: " + data);
        }
    }
}
