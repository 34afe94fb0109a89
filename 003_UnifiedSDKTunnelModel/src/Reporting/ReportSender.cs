/*
 * Sends tracking events to a rotating list of reporting endpoints and keeps the events it could
 * not send for later retries. Track wraps the name and properties in a ReportingEvent and
 * schedules SendReportingEvent on the background queue. A failed send moves to the next endpoint
 * that resolves through DNS and tries again. An event that is still unsent goes into a queue that
 * is loaded from and saved through ReportFileManager. A periodic timer re-schedules queued events
 * when the background queue is idle, and when the rotator has no endpoint left, sending pauses for
 * a cooldown and then resumes from the first endpoint. The endpoint list, current index and
 * sending flag are static and so shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Reporting;
using UnifiedSDK.Tunnel.Model.Reporting.Model;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Network;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace UnifiedSDK.Tunnel.Model.Reporting
{
    internal class ReportSender : IReportSender, IDisposable
    {
        private static readonly Uri DefaultReportEndpoint = new Uri("https://event.reporting.example/");
        private static readonly TimeSpan UnsentReportsTimerPeriod = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan AllowsReportSendingDueTime = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Only grows: UpdateReportEndpoints appends endpoints not already present and never
        /// removes any.
        /// </summary>
        private static readonly List<Uri> ReportEndpointsCollection = new();
        private static int currentBaseUriIndex;
        /// <summary>
        /// Starts at 0, so sending is not allowed until ResetSendingReports runs, as at the end of
        /// UpdateReportEndpoints; events tracked before that go to the unsent queue.
        /// </summary>
        private static int isReportSendingAllowed;
        private readonly IDnsResolver dnsResolver;
        private readonly CancellationTokenSource cancellationTokenSource = new();
        private readonly SdkConfiguration configuration;
        private readonly ILogger<ReportSender> logger;
        private readonly ReportFileManager reportFileManager;
        private readonly Timer unsentReportsTimer;
        private readonly Timer reportSendCooldownTimer;
        private readonly BackgroundQueue backgroundQueue;
        private readonly BackendProvider backendProvider;
        private Rotator<Uri> reportingEndpointsRotator;
        private ConcurrentQueue<ReportingEvent> unsentReportingEvents;
        private bool disposedValue;
        private const string DefaultGprTopic = "hydra_kit";
        private string gprTopic;

        public ReportSender(SdkConfiguration configuration,
                            ReportFileManager reportFileManager,
                            BackgroundQueue backgroundQueue,
                            BackendProvider backendProvider,
                            ILogger<ReportSender> logger,
                            IDnsResolver resolver)
        {
            this.configuration = configuration;
            this.reportFileManager = reportFileManager;
            this.backgroundQueue = backgroundQueue;
            this.backendProvider = backendProvider;
            this.logger = logger;
            this.dnsResolver = resolver;

            // Both timers are created stopped; ResetSendingReports starts the unsent timer and
            // TakeNextEndpoint arms the cooldown timer.
            unsentReportsTimer = new Timer(UnsentReportsTimer_Tick, null, -1, -1);
            reportSendCooldownTimer = new Timer(AllowsReportSending, null, -1, -1);

            reportingEndpointsRotator = new Rotator<Uri>(ReportEndpointsCollection, CurrentBaseUriIndex);

            UpdateTopic(DefaultGprTopic);

            // Runs in the background without being awaited, so the default endpoint may not be in
            // the list yet when the constructor returns.
            _ = Task.Run(() => UpdateReportEndpoints(new[] { DefaultReportEndpoint }));
        }

        private static int CurrentBaseUriIndex
        {
            // CompareExchange with equal values only reads the field, giving an atomic read that
            // matches the Exchange in the setter.
            get => Interlocked.CompareExchange(ref currentBaseUriIndex, 0, 0);
            set => Interlocked.Exchange(ref currentBaseUriIndex, value);
        }

        private static bool IsReportSendingAllowed
        {
            get => Interlocked.CompareExchange(ref isReportSendingAllowed, 0, 0) == 1;
            set => Interlocked.Exchange(ref isReportSendingAllowed, value ? 1 : 0);
        }

        private string GprTopic => gprTopic ?? throw new InvalidOperationException("GprTopic is not set.");

        private Uri CurrentReportEndpoint => ReportEndpointsCollection[CurrentBaseUriIndex];

        private ConcurrentQueue<ReportingEvent> UnsentReportingEvents
        {
            // Loaded from the report file on first access; later calls reuse the same queue.
            get => unsentReportingEvents ??= reportFileManager.ReadEventsFromFile();
        }

        public void UpdateTopic(string topic)
        {
            gprTopic = topic;
        }

        public async Task UpdateReportEndpoints(IEnumerable<Uri> endpoints)
        {
            // A DNS failure is only logged; the endpoints are still added below.
            try
            {
                await dnsResolver.ResolveAsync(endpoints.Select(x => x.Host), false).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, $"DNS resolving failed for reporting endpoints {string.Join(", ", endpoints.Select(x => x.Host))}.");
            }


            ReportEndpointsCollection.AddRange(endpoints.Where(x => !ReportEndpointsCollection.Contains(x)));

            // Restarts rotation at the first endpoint and re-enables sending, which also stops any
            // running cooldown.
            CurrentBaseUriIndex = 0;
            reportingEndpointsRotator = new Rotator<Uri>(ReportEndpointsCollection, CurrentBaseUriIndex);
            ResetSendingReports();
        }

        public void Track(string eventName, IReadOnlyDictionary<string, object> properties)
        {
            // With analytics off, the event is dropped rather than queued for later.
            if (!configuration.IsAnalyticsEnabled)
            {
                return;
            }

            var timestamp = DateTimeOffset.UtcNow.GetTimestampFromDateTimeOffset();
            ReportingEvent reportingEvent = new ReportingEvent
            {
                Timestamp = timestamp,
                EventName = eventName,
                Properties = properties
            };

            logger.LogDebug("Track event:");
            logger.LogDebug(JsonConvert.SerializeObject(reportingEvent, Formatting.Indented));

            // The instance's token is passed down to the backend call, and Dispose cancels it.
            backgroundQueue.Add(() => SendReportingEvent(reportingEvent, cancellationTokenSource.Token).ConfigureAwait(false), "SendReportingEvent");
        }

        private async Task SendReportingEvent(ReportingEvent reportingEvent, CancellationToken token)
        {
            try
            {
                // When sending is paused, or the send throws because every endpoint was exhausted,
                // the event falls through to the unsent queue.
                if (IsReportSendingAllowed && await SendReportAsync(reportingEvent, token).ConfigureAwait(false))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, $"The error occurred during sending the reporting event {reportingEvent.EventName}-{reportingEvent.Timestamp}.");
            }

            UnsentReportingEvents.Enqueue(reportingEvent);
        }

        private void TakeNextEndpoint()
        {
            // Advances until an endpoint's host resolves to a non-null entry; hosts whose
            // resolution throws are skipped.
            HostEntry hostEntry = null;

            do
            {
                // When the rotator has no endpoint left, sending is paused: the retry timer stops,
                // the cooldown timer fires once after 60 seconds to call ResetSendingReports, and
                // the index goes back to 0 before the throw ends the caller's retry chain.
                if (!reportingEndpointsRotator.MoveNext())
                {
                    logger.LogDebug($"All available reporting endpoints ({string.Join(", ", ReportEndpointsCollection)}) are blocked.");
                    unsentReportsTimer.Change(-1, -1);
                    reportSendCooldownTimer.Change(AllowsReportSendingDueTime, Timeout.InfiniteTimeSpan);
                    IsReportSendingAllowed = false;
                    CurrentBaseUriIndex = 0;
                    throw new ReportingEndpointBlockedException($"All available reporting endpoints ({string.Join(", ", ReportEndpointsCollection)}) are blocked.", CurrentReportEndpoint);
                }

                try
                {
                    hostEntry = dnsResolver.Resolve(reportingEndpointsRotator.Current.Host, false, null, null);
                }
                catch
                {
                    continue;
                }

                // Recorded after every resolve call that does not throw, so CurrentReportEndpoint
                // follows the rotator's position.
                CurrentBaseUriIndex = reportingEndpointsRotator.Index;
            }
            while (hostEntry == null);
        }

        private void UnsentReportsTimer_Tick(object arg)
        {
            try
            {
                // Skips this tick while other jobs are still queued or analytics is off, so
                // retries don't pile up behind pending sends.
                if (!backgroundQueue.IsEmpty || !configuration.IsAnalyticsEnabled)
                {
                    return;
                }

                try
                {
                    // The queue is saved before it is drained, so the file keeps the events that
                    // are being retried in this tick.
                    reportFileManager.SaveEventsToFile(UnsentReportingEvents);
                }
                catch (Exception exception)
                {
                    logger.LogWarning(exception, "The error occurred during saving the unsent reporting events to the temporary storage");
                }

                if (CurrentReportEndpoint == null)
                {
                    logger.LogError("The reporting endpoint is not set. Cancelling the sending reports.");
                    unsentReportsTimer.Change(-1, -1);
                    return;
                }

                if (gprTopic == null)
                {
                    logger.LogError("The reporting topic is not set. Cancelling the sending reports.");
                    unsentReportsTimer.Change(-1, -1);
                    return;
                }

                // Each dequeued event gets its own send job; a send that fails again puts the
                // event back into the queue for a later tick.
                while (!cancellationTokenSource.Token.IsCancellationRequested && UnsentReportingEvents.TryDequeue(out var unsentReportingEvent))
                {
                    backgroundQueue.Add(() => SendReportingEvent(unsentReportingEvent, cancellationTokenSource.Token).ConfigureAwait(false), "SendReportingEvent");
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "The error occurred during sending unsent events.");
            }
        }

        private void AllowsReportSending(object arg)
        {
            ResetSendingReports();
        }

        private async Task<bool> SendReportAsync(ReportingEvent reportingEvent, CancellationToken token)
        {
            var eventId = $"{reportingEvent.EventName}-{reportingEvent.Timestamp}";
            // The content is disposed only after SendAsync returns, so every retry in its
            // recursion reuses the same body.
            using var content = new StringContent(JsonConvert.SerializeObject(reportingEvent, Formatting.None), Encoding.UTF8, "application/json");
            return await SendAsync(eventId, content, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Each false result or exception advances to the next resolvable endpoint and retries
        /// recursively; the recursion ends with true on success or with the exception
        /// TakeNextEndpoint throws when no endpoint is left.
        /// </summary>
        private async Task<bool> SendAsync(string eventId, StringContent content, CancellationToken? token = null)
        {
            // Resolved relative to the endpoint, so the default topic gives the path
            // api/report/hydra_kit under the endpoint's base; a base URI without a trailing slash
            // would have its last segment replaced.
            var uri = new Uri(CurrentReportEndpoint, $"api/report/{GprTopic}");

            try
            {
                var success = await backendProvider.SendReportingEvent(eventId, uri, content, token).ConfigureAwait(false);
                if (!success)
                {
                    TakeNextEndpoint();
                    return await SendAsync(eventId, content, token).ConfigureAwait(false);
                }

                return success;
            }
            catch
            {
                TakeNextEndpoint();
                return await SendAsync(eventId, content, token).ConfigureAwait(false);
            }
        }

        private void ResetSendingReports()
        {
            // Clears any pause: allows sending, cancels a pending cooldown and starts the retry
            // timer immediately and then every 60 seconds.
            IsReportSendingAllowed = true;
            reportSendCooldownTimer.Change(-1, -1);
            unsentReportsTimer.Change(TimeSpan.Zero, UnsentReportsTimerPeriod);
        }

        /// <summary>
        /// Cancels the shared token and stops both timers, then saves whatever is still in the
        /// unsent queue; reading the queue here loads it from the file if it was never touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    cancellationTokenSource.Cancel();
                    unsentReportsTimer.Dispose();
                    reportSendCooldownTimer.Dispose();

                    reportFileManager.SaveEventsToFile(UnsentReportingEvents);

                    reportingEndpointsRotator.Dispose();
                    cancellationTokenSource.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
