/*
 * Turns config-service API calls into tracking events sent through an IReportSender, collecting
 * data per attempt Guid. The order per id is: BeginOperation registers an OperationTrackingData
 * and immediately sends an opening event; any number of OperationInvoked callbacks then fill in
 * server-side details; EndOperation fills in client-side error data and duration when still
 * missing, sends the closing event and drops the entry. Looking up an id outside that window
 * throws KeyNotFoundException. The dictionary is locked on every access, but the event objects
 * inside it are written outside the lock.
 */
using UnifiedSDK.Tunnel.Model.Configuration.Tracking;
using UnifiedSDK.Tunnel.Model.Reporting;
using UnifiedSDK.Tunnel.Model.Reporting.Model;
using UnifiedSDK.ServiceDiscovery;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Configuration.Tracking
{
    /// <summary>
    /// Encapsulates the logic to report configuration API events.
    /// </summary>
    internal sealed class ConfigRequestTrackingService
    {
        private readonly IReportSender reportSender;

        /// <summary>
        /// Entries live from BeginOperation until EndOperation, and every read and write of the
        /// dictionary locks on the dictionary itself.
        /// </summary>
        private readonly Dictionary<Guid, OperationTrackingData> operationTrackingDataByAttemptIDs =
            new Dictionary<Guid, OperationTrackingData>();

        public ConfigRequestTrackingService(IReportSender reportSender)
        {
            this.reportSender = reportSender;
        }

        /// <summary>
        /// This method handles the OperationInvoked event from the service discovery and
        /// collects tracking data from the response of the config service.
        /// </summary>
        /// <param name="e">Instance of arguments of the OperationInvoked event.</param>
        public void OperationInvoked(OperationInvokedEventArgs e)
        {
            // Callbacks whose Tag is not a Guid are ignored before any lookup.
            if (!(e.Tag is Guid guid))
            {
                return;
            }

            // Throws KeyNotFoundException if the Guid was never begun or has already ended.
            var eventData = GetOperationTrackingData(guid);

            if (e.Address != null)
            {
                eventData.ConfigurationEvent.ServerDomain = e.Address.Host;
            }
            else
            {
                // A null address aborts the callback after the lookup, so none of the entry's
                // other fields are set by this call.
                throw new InvalidOperationException();
            }

            eventData.ConfigurationEvent.Source = e.Address.LocalPath;

            if (e.Duration != null)
            {
                // The duration is truncated to whole milliseconds, so 250.7 ms becomes 250. Once
                // it is set, EndOperation keeps it instead of the stopwatch time.
                eventData.ConfigurationEvent.Duration = (long)e.Duration.Value.TotalMilliseconds;
            }

            if (e.StatusCode != null)
            {
                eventData.ConfigurationEvent.Status = (int)e.StatusCode.Value;
            }

            CollectProperties(e.Metadata, eventData);
            // Each callback overwrites ErrorCode with Success or ServerError, but ErrorMessage is
            // only written when an exception is present. EndOperation uses that message to tell
            // whether server-side error data already exists.
            SetServerExceptionData(e.Exception, eventData);
        }

        /// <summary>
        /// Starts the collection of tracking data about the performed API operation.
        /// </summary>
        /// <param name="eventType">Type of event to be sent to the collector service.</param>
        /// <param name="id">Unique ID of the operation.</param>
        /// <param name="apiContent">Optional content to dispatch in a Track events.</param>
        public void BeginOperation(
            TrackingEventType eventType,
            Guid id,
            string apiContent,
            Uri requestUri,
            ServiceDiscoveryOperationContext operationContext)
        {
            // Add throws ArgumentException for a duplicate id before any event is sent. The
            // opening event is sent while the lock is held.
            lock (operationTrackingDataByAttemptIDs)
            {
                var operationTrackingData = new OperationTrackingData(id, operationContext);
                operationTrackingDataByAttemptIDs.Add(id, operationTrackingData);

                // The report is built from a separate tracking object, so later changes to the
                // stored entry do not affect this event, and this event does not change the entry.
                ReportBeginOperation(eventType, id, apiContent, requestUri, operationContext);
            }
        }

        /// <summary>
        /// Ends the collection of tracking data about the performed config service API operation.
        /// </summary>
        /// <param name="eventType">Type of event to be sent to the collector service.</param>
        /// <param name="id">Unique ID of the operation.</param>
        /// <param name="apiContent">Optional content to dispatch in a Track events.</param>
        /// <param name="exception">Exception instance if the operation finished with an exception. Can be <see langword="null"/>.</param>
        public void EndOperation(
            TrackingEventType eventType,
            Guid id,
            string apiContent,
            Exception exception)
        {
            var data = GetOperationTrackingData(id);

            // Only collect data if it wasn't collected by the onOperationInvoked method before.
            bool alreadyFilled = !string.IsNullOrEmpty(data.ConfigurationEvent.ErrorMessage);

            // A server error already recorded by OperationInvoked is not overwritten by the
            // exception the caller saw.
            if ((exception != null) && !alreadyFilled)
            {
                CollectExceptionData(exception, data);
            }

            // The stopwatch started when BeginOperation created the entry, so the elapsed time
            // spans the whole operation. It is used only when no callback or response metadata
            // supplied a duration.
            data.DurationStopwatch.Stop();

            if (!data.ConfigurationEvent.Duration.HasValue)
            {
                data.ConfigurationEvent.Duration = data.DurationStopwatch.ElapsedMilliseconds;
            }

            if (apiContent != null)
            {
                data.ConfigurationEvent.ApiContent = apiContent;
            }

            SendEvent(eventType, data);

            lock (operationTrackingDataByAttemptIDs)
            {
                // Once the entry is removed, a late OperationInvoked for this id throws
                // KeyNotFoundException.
                operationTrackingDataByAttemptIDs.Remove(id);
            }
        }

        /// <summary>
        /// Only ApiRequest and ApiResponse have keys; any other type throws
        /// InvalidOperationException.
        /// </summary>
        private static string GetEventKey(TrackingEventType eventType)
        {
            string result;
            switch (eventType)
            {
                case TrackingEventType.ApiRequest:
                    result = "api_request";
                    break;
                case TrackingEventType.ApiResponse:
                    result = "api_response";
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return result;
        }

        private static void ProcessDataBeforeSending(OperationTrackingData data)
        {
            RemoveVersionFromGetRequestSourceString(data);
        }

        /// <summary>
        /// Collapses any path starting with /config/get/ to /config/get, so /config/get/abc becomes
        /// /config/get. The match is ordinal, so a path that differs in case is left as is.
        /// </summary>
        private static void RemoveVersionFromGetRequestSourceString(OperationTrackingData data)
        {
            if (!string.IsNullOrEmpty(data.ConfigurationEvent.Source))
            {
                const string getMethodUrlStart = "/config/get/";

                var url = data.ConfigurationEvent.Source;
                if (url.StartsWith(getMethodUrlStart, StringComparison.Ordinal))
                {
                    data.ConfigurationEvent.Source = "/config/get";
                }
            }
        }

        /// <summary>
        /// No exception means Success, with ErrorMessage left untouched. An exception means
        /// ServerError, with its message recorded.
        /// </summary>
        private static void SetServerExceptionData(Exception exception, OperationTrackingData trackingData)
        {
            var errorCode = ConfigurationErrorCode.Success;
            if (exception != null)
            {
                errorCode = ConfigurationErrorCode.ServerError;

                var errorMessage = GetExceptionMessage(exception);
                trackingData.ConfigurationEvent.ErrorMessage = errorMessage;
            }

            trackingData.ConfigurationEvent.ErrorCode = (int)errorCode;
        }

        private static string GetExceptionMessage(Exception exception)
        {
            // Web exception messages are kept as they are; other messages are prefixed with the
            // full type name, as in System.TimeoutException: <message>.
            return exception is ServiceDiscoveryWebException ?
                exception.Message : $"{exception.GetType().FullName}: {exception.Message}";
        }

        private static void CollectExceptionData(Exception exception, OperationTrackingData trackingData)
        {
            // Error on client side.
            trackingData.ConfigurationEvent.Status = 0;
            trackingData.ConfigurationEvent.ErrorCode = (int)ConfigurationErrorCode.ClientError;
            trackingData.ConfigurationEvent.ErrorMessage = GetExceptionMessage(exception);

            // Server processed the request and returned an error.
            if (exception is ServiceDiscoveryWebException webException)
            {
                // A web exception replaces the client-side defaults with ServerError, its HTTP
                // status, and the request URI's host and path.
                trackingData.ConfigurationEvent.ErrorCode = (int)ConfigurationErrorCode.ServerError;
                trackingData.ConfigurationEvent.Status = (int)webException.HttpStatusCode;

                trackingData.ConfigurationEvent.ServerDomain = webException.RequestUri.Host;
                trackingData.ConfigurationEvent.Source = webException.RequestUri.LocalPath;

                if (webException.ResponseMetadata != null)
                {
                    ProcessResponseMetadata(webException.ResponseMetadata);
                }
            }

            // Metadata values win over those taken from the exception: status and domain when
            // present, and duration and ServerError always.
            void ProcessResponseMetadata(ResponseMetadata metadata)
            {
                if (metadata.StatusCode != null)
                {
                    trackingData.ConfigurationEvent.Status = (int)metadata.StatusCode.Value;
                }

                if (metadata.RequestUri != null)
                {
                    trackingData.ConfigurationEvent.ServerDomain = metadata.RequestUri.Host;
                    if (string.IsNullOrEmpty(trackingData.ConfigurationEvent.Source))
                    {
                        trackingData.ConfigurationEvent.Source = metadata.RequestUri.LocalPath;
                    }
                }

                // Setting Duration here means EndOperation will not fall back to the stopwatch.
                trackingData.ConfigurationEvent.Duration = (long)metadata.Duration.TotalMilliseconds;
                trackingData.ConfigurationEvent.ErrorCode = (int)ConfigurationErrorCode.ServerError;
                CollectProperties(metadata, trackingData);
            }
        }

        private static void CollectProperties(ResponseMetadata metadata, OperationTrackingData trackingData)
        {
            CollectApiIdProperty(metadata, trackingData);
            CollectConfigurationDetailsProperty(metadata, trackingData);
        }

        internal static void CollectApiIdProperty(ResponseMetadata metadata, OperationTrackingData trackingData)
        {
            // A missing metadata object or key leaves the field unchanged. A value that is not a
            // string makes the cast throw InvalidCastException.
            if (metadata != null &&
                ((IDictionary<string, object>)metadata.Properties).TryGetValue("ApiRequestID", out var value))
            {
                trackingData.ConfigurationEvent.ApiRequestID = (string)value;
            }
        }

        internal static void CollectConfigurationDetailsProperty(ResponseMetadata metadata, OperationTrackingData trackingData)
        {
            if (metadata != null &&
                ((IDictionary<string, object>)metadata.Properties).TryGetValue("Details", out var value))
            {
                trackingData.ConfigurationEvent.Details = (string)value;
            }
        }

        private void ReportBeginOperation(
            TrackingEventType eventType,
            Guid id,
            string apiContent,
            Uri requestUri,
            ServiceDiscoveryOperationContext operationContext)
        {
            // Fresh data with the same attempt id and context; its Duration stays null and its
            // stopwatch is never read.
            var trackingData = new OperationTrackingData(id, operationContext);
            trackingData.ConfigurationEvent.ServerDomain = requestUri.Host;
            trackingData.ConfigurationEvent.Source = requestUri.LocalPath;

            if (apiContent != null)
            {
                trackingData.ConfigurationEvent.ApiContent = apiContent;
            }

            SendEvent(eventType, trackingData);
        }

        private void SendEvent(TrackingEventType eventType, OperationTrackingData data)
        {
            // Source is changed in place before sending, so the tracked entry itself also carries
            // the collapsed path.
            ProcessDataBeforeSending(data);
            reportSender.Track(GetEventKey(eventType), data.ConfigurationEvent.ToReadOnlyDictionary());
        }

        private OperationTrackingData GetOperationTrackingData(Guid id)
        {
            lock (operationTrackingDataByAttemptIDs)
            {
                return operationTrackingDataByAttemptIDs[id];
            }
        }
    }
}
