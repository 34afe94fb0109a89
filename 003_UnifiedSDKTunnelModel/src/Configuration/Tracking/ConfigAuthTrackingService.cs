/*
 * Collects telemetry for configuration authentication operations and sends one report when each
 * operation ends. BeginOperation registers tracking data under a Guid. OperationInvoked copies
 * server address, timing, status and response properties onto that data for invocations tagged
 * with the Guid. EndOperation fills in the reason, client-side exception details and a fallback
 * duration, tracks the event and discards the entry. The lock covers only the dictionary; the
 * tracking data itself is updated outside it.
 */
using System;
using System.Collections.Generic;
using UnifiedSDK.ServiceDiscovery;
using UnifiedSDK.Tunnel.Model.Reporting;
using UnifiedSDK.Tunnel.Model.Reporting.Model;

namespace UnifiedSDK.Tunnel.Model.Configuration.Tracking;

internal sealed class ConfigAuthTrackingService
{
    /// <summary>
    /// Entries live from BeginOperation until ReportEventCore removes them; a lookup for an
    /// unregistered id throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<Guid, OperationTrackingData> operationTrackingDataByAttemptIDs = new();

    private readonly IReportSender reportSender;

    public ConfigAuthTrackingService(IReportSender reportSender)
    {
        this.reportSender = reportSender;
    }

    public void BeginOperation(Guid id, ServiceDiscoveryOperationContext operationContext)
    {
        lock (operationTrackingDataByAttemptIDs)
        {
            var createdTrackingData = new OperationTrackingData(id, operationContext);
            // Add throws ArgumentException if the same id is begun again before it ends.
            operationTrackingDataByAttemptIDs.Add(id, createdTrackingData);
        }
    }
    public void OperationInvoked(OperationInvokedEventArgs e)
    {
        // Invocations whose tag is not a Guid are ignored.
        if (e.Tag is not Guid id)
            return;

        OperationTrackingData operationTrackingData = GetOperationTrackingData(id);

        if (e.Address != null)
            operationTrackingData.ConfigurationEvent.ServerDomain = e.Address.Host;
        else
            throw new InvalidOperationException();
        operationTrackingData.ConfigurationEvent.Endpoint = e.Address.LocalPath;

        if (e.Duration.HasValue)
            operationTrackingData.ConfigurationEvent.Duration = (long)e.Duration.Value.TotalMilliseconds;

        if (e.StatusCode.HasValue)
            operationTrackingData.ConfigurationEvent.StatusCode = (int)e.StatusCode.Value;

        CollectProperties(e.Metadata, operationTrackingData);

        // An invocation without an exception resets the error fields to Success, so only the
        // latest invocation's outcome remains.
        SetServerExceptionData(e.Exception, operationTrackingData);
    }
    public void EndOperation(TrackingEventType eventType, Guid id, string reason, Exception exception)
        => ReportEventCore(GetEventKey(eventType), id, reason, exception);

    private static string GetEventKey(TrackingEventType eventType)
    {
        // Only Auth has an event key; any other type throws.
        return eventType switch
        {
            TrackingEventType.Auth => "auth",
            _ => throw new InvalidOperationException()
        };
    }

    private static void SetServerExceptionData(Exception exception, OperationTrackingData trackingData)
    {
        ConfigurationErrorCode configError = ConfigurationErrorCode.Success;
        if (exception != null)
        {
            configError = ConfigurationErrorCode.ServerError;
            string exceptionMessage = GetExceptionMessage(exception);
            trackingData.ConfigurationEvent.ErrorMessage = exceptionMessage;
        }
        else
            trackingData.ConfigurationEvent.ErrorMessage = null;
        trackingData.ConfigurationEvent.ErrorCode = (int)configError;
    }
    private static string GetExceptionMessage(Exception exception)
    {
        if (exception is ServiceDiscoveryWebException)
            return exception.Message;
        return exception.GetType().FullName + ": " + exception.Message;
    }

    /// <summary>
    /// Starts from a client error with status 0, then applies response metadata from an inner web
    /// exception and after it from the outer one. The outer metadata therefore wins when both
    /// exist, and either one turns the code into ServerError.
    /// </summary>
    private static void CollectExceptionData(Exception exception, OperationTrackingData trackingData)
    {
        void ProcessResponseMetadata(ResponseMetadata metadata)
        {
            if (metadata.StatusCode.HasValue)
                trackingData.ConfigurationEvent.StatusCode = (int)metadata.StatusCode;
            if (metadata.RequestUri != null)
            {
                trackingData.ConfigurationEvent.ServerDomain = metadata.RequestUri.Host;
                // An endpoint already recorded by OperationInvoked is kept.
                if (string.IsNullOrEmpty(trackingData.ConfigurationEvent.Endpoint))
                    trackingData.ConfigurationEvent.Endpoint = metadata.RequestUri.LocalPath;
            }
            trackingData.ConfigurationEvent.Duration = (long)metadata.Duration.TotalMilliseconds;
            trackingData.ConfigurationEvent.ErrorCode = (int)ConfigurationErrorCode.ServerError;
            CollectProperties(metadata, trackingData);
        }

        trackingData.ConfigurationEvent.StatusCode = 0;
        trackingData.ConfigurationEvent.ErrorCode = (int)ConfigurationErrorCode.ClientError;
        trackingData.ConfigurationEvent.ErrorMessage = GetExceptionMessage(exception);

        if (exception.InnerException is ServiceDiscoveryWebException webExceptionInner && webExceptionInner.ResponseMetadata != null)
            ProcessResponseMetadata(webExceptionInner.ResponseMetadata);

        if (exception is ServiceDiscoveryWebException webException && webException.ResponseMetadata != null)
            ProcessResponseMetadata(webException.ResponseMetadata);
    }

    private static void CollectProperties(ResponseMetadata metadata, OperationTrackingData trackingData)
    {
        CollectApiRequestID(metadata, trackingData);
        CollectErrorDetails(metadata, trackingData);
    }

    private void ReportEventCore(string eventKey, Guid id, string reason, Exception exception)
    {
        OperationTrackingData operationTrackingData = GetOperationTrackingData(id);

        if (!string.IsNullOrEmpty(reason))
            operationTrackingData.ConfigurationEvent.Reason = reason;

        // A message already set by an invocation means the server failure is recorded, so the
        // end-of-operation exception does not overwrite it.
        bool websiteExceptionOccured = !string.IsNullOrEmpty(operationTrackingData.ConfigurationEvent.ErrorMessage);
        if (exception != null && !websiteExceptionOccured)
            CollectExceptionData(exception, operationTrackingData);

        operationTrackingData.DurationStopwatch.Stop();

        // A duration reported by an invocation takes precedence; the stopwatch value is used only
        // when none was reported.
        if (operationTrackingData.ConfigurationEvent.Duration == null)
            operationTrackingData.ConfigurationEvent.Duration = operationTrackingData.DurationStopwatch.ElapsedMilliseconds;

        reportSender.Track(eventKey, operationTrackingData.ConfigurationEvent.ToReadOnlyDictionary());

        // Removed after tracking, so a later call with the same id throws.
        lock (operationTrackingDataByAttemptIDs)
            operationTrackingDataByAttemptIDs.Remove(id);
    }

    private OperationTrackingData GetOperationTrackingData(Guid id)
    {
        lock (operationTrackingDataByAttemptIDs)
            return operationTrackingDataByAttemptIDs[id];
    }

    internal static void CollectApiRequestID(ResponseMetadata metadata, OperationTrackingData trackingData)
    {
        // Null metadata or a missing key leaves the field unchanged; a value that is not a string
        // makes the cast throw InvalidCastException.
        if (metadata?.Properties.TryGetValue("ApiRequestID", out object metadataApiRequestID) == true)
            trackingData.ConfigurationEvent.ApiRequestID = (string)metadataApiRequestID;
    }

    internal static void CollectErrorDetails(ResponseMetadata metadata, OperationTrackingData trackingData)
    {
        if (metadata?.Properties.TryGetValue("Details", out object details) == true)
            trackingData.ConfigurationEvent.Details = (string)details;
    }
}
