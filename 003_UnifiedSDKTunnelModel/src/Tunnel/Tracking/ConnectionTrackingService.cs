/*
 * Tracks connection attempts keyed by attempt GUID and reports each one once. BeginOperation
 * stores a new event with SDK, app, carrier and device data and starts a stopwatch. The
 * OperationInvoked overloads fill protocol, session, server and traffic fields on the stored
 * event. EndOperation removes the entry, completes its duration and error fields, and sends it
 * through IReportSender under a key picked by event type. Calls for an attempt that was not begun,
 * or was already ended, change nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Reporting;
using UnifiedSDK.Tunnel.Model.Reporting.Model;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Tracking
{
    /// <summary>
    /// Collects the data of one connection attempt (protocol, session, server, traffic) and reports
    /// it when the attempt ends.
    /// </summary>
    internal sealed class ConnectionTrackingService
    {
        private readonly IReportSender reportSender;

        /// <summary>
        /// Each attempt's event paired with its stopwatch; the dictionary is also the lock object
        /// for every access to it.
        /// </summary>
        private readonly Dictionary<Guid, (ConnectionEvent Event, Stopwatch Stopwatch)> connectionEventsByAttemptIDs = [];

        public ConnectionTrackingService(IReportSender reportSender)
        {
            this.reportSender = reportSender;
        }

        public void BeginOperation(Guid attemptId)
        {
            lock (connectionEventsByAttemptIDs)
            {
                // Assigning through the indexer means beginning the same attempt again replaces
                // its event and restarts its timing, dropping earlier data.
                connectionEventsByAttemptIDs[attemptId] = (new ConnectionEvent
                {
                    AttemptID = attemptId.ToString(),
                    SdkVersion = SdkProvider.SdkVersion?.ToString(),
                    AppVersion = SdkProvider.AppVersion?.ToString(),
                    CarrierId = SdkProvider.CarrierId,
                    DeviceId = SdkProvider.DeviceId,
                }, Stopwatch.StartNew());
            }
        }

        public void OperationInvoked(Guid attemptId, Protocol protocol, ISessionInfo session, ProvidedServer server)
        {
            if (TryGetEvent(attemptId, out var connectionEvent))
            {
                connectionEvent.Protocol = protocol.ToString();
                connectionEvent.SessionId = session?.SessionId.ToString();
                // IPv4 is preferred and Address is the fallback; a null server leaves the IP and
                // country null.
                connectionEvent.ServerIp = server?.IPv4 ?? server?.Address;
                connectionEvent.ServerCountry = server?.Country;
            }
        }

        public void OperationInvoked(Guid attemptId, TrafficCountersEventArgs e)
        {
            if (TryGetEvent(attemptId, out var connectionEvent))
            {
                // Rx goes to BytesIn and Tx to BytesOut; each call overwrites them, so the last
                // counters received are the ones reported.
                connectionEvent.BytesIn = e.Rx;
                connectionEvent.BytesOut = e.Tx;
            }
        }

        /// <summary>
        /// Reports the attempt and forgets it; an attempt that was never begun is not reported.
        /// </summary>
        public void EndOperation(TrackingEventType eventType, Guid attemptId, OperationalError error, string message, string? connectionLog)
        {
            (ConnectionEvent Event, Stopwatch Stopwatch) data;
            lock (connectionEventsByAttemptIDs)
            {
                // Removing under the lock lets only one EndOperation per attempt get the entry;
                // the rest of the method runs outside the lock.
                if (!connectionEventsByAttemptIDs.Remove(attemptId, out data))
                {
                    return;
                }
            }

            data.Stopwatch.Stop();
            data.Event.Duration = data.Stopwatch.ElapsedMilliseconds;
            data.Event.Error = error.ToString();
            data.Event.ErrorCode = (int)error;
            data.Event.ErrorMessage = message;
            // Example: ConnectionTimeout gives ConnectionStuck, while any error not listed in
            // GetErrorCategory gives ConnectionError.
            data.Event.Category = GetErrorCategory(error);
            data.Event.ConnectionLog = connectionLog;

            // GetEventKey throws InvalidOperationException for a non-connection type, and by then
            // the entry has already been removed.
            reportSender.Track(GetEventKey(eventType), data.Event.ToReadOnlyDictionary());
        }

        private static int GetErrorCategory(OperationalError error) => error switch
        {
            OperationalError.None => ConnectionErrorCategory.Success,
            OperationalError.ConnectionCanceled => ConnectionErrorCategory.Canceled,
            OperationalError.NoInternetConnection => ConnectionErrorCategory.NoNetworkError,
            OperationalError.ConnectionTimeout => ConnectionErrorCategory.ConnectionStuck,
            _ => ConnectionErrorCategory.ConnectionError,
        };

        private static string GetEventKey(TrackingEventType eventType) => eventType switch
        {
            TrackingEventType.ConnectionStart => TrackingEventKeys.ConnectionStart,
            TrackingEventType.ConnectionStartDetailed => TrackingEventKeys.ConnectionStartDetailed,
            TrackingEventType.ConnectionEnd => TrackingEventKeys.ConnectionEnd,
            TrackingEventType.ConnectionEndDetailed => TrackingEventKeys.ConnectionEndDetailed,
            // Only the connection event types have a key here.
            _ => throw new InvalidOperationException(),
        };

        private bool TryGetEvent(Guid attemptId, out ConnectionEvent connectionEvent)
        {
            lock (connectionEventsByAttemptIDs)
            {
                bool found = connectionEventsByAttemptIDs.TryGetValue(attemptId, out var data);
                // When the key is absent, data is the default tuple, so the out value is null and
                // callers must check the returned flag.
                connectionEvent = data.Event;
                return found;
            }
        }
    }
}
