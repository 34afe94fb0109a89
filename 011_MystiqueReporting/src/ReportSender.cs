/*
 * ReportSender posts reporting events as JSON to a stored URI and keeps the events that fail in a
 * queue that ReportFileManager persists to a file. Track tries to send at once and, on a failed
 * status or an exception, queues the event and saves the queue. A timer started in the constructor
 * fires immediately and then every minute to drain the queue, and a one-slot semaphore lets only
 * one drain run at a time. The queue is loaded lazily from the file and written back after each
 * drain and on Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mystique.Extensions;
using Mystique.Shared;
using NLog;
using Newtonsoft.Json;

namespace Mystique.Reporting
{
    public sealed class ReportSender : IReportSender, IDisposable
    {
        /// <summary>
        /// Timer period in milliseconds, so 60000 is one minute.
        /// </summary>
        private const int SendingTimerPeriod = 60000;

        private readonly ILogger logger;
        private readonly ReportFileManager reportFileManager;
        private readonly Timer eventSenderTimer;

        /// <summary>
        /// With an initial and maximum count of 1 this acts as a lock held across the awaits of a
        /// drain.
        /// </summary>
        private readonly SemaphoreSlim sendingReportsAvailable = new SemaphoreSlim(1,1);
        private ConcurrentQueue<ReportingEvent> unsentReportingEvents;
        private bool disposedValue;
        private Uri reportUri;

        public ReportSender(ILogger logger,
            ReportFileManager reportFileManager)
        {
            Check.NotNull(logger, nameof(logger));
            Check.NotNull(reportFileManager, nameof(reportFileManager));

            this.logger = logger;
            this.reportFileManager = reportFileManager;
            eventSenderTimer = new Timer(SendUnsentReports, null, 0, SendingTimerPeriod);
        }

        /// <summary>
        /// When the file read returns null, the null is not cached, so every later access reads the
        /// file again.
        /// </summary>
        private ConcurrentQueue<ReportingEvent> UnsentReportingEvents => unsentReportingEvents ?? (unsentReportingEvents = reportFileManager.ReadEventsFromFile());

        public void InitializeReporting(Uri reportUri)
        {
            // Send posts to whatever this holds, so it is set here before events can be delivered.
            this.reportUri = reportUri;
        }

        public async Task Track(string eventName, IReadOnlyDictionary<string, object> properties)
        {
            var now = DateTimeOffset.UtcNow.GetTimestampFromDateTimeOffset();
            var reportingEvent = new ReportingEvent
            {
                Timestamp = now,
                EventName = eventName,
                Properties = properties
            };

            try
            {
                // A non-success status yields false and a thrown error goes to the catch; both
                // fall through to queueing below.
                var successfulSent = await Send(reportingEvent)
                    .ConfigureAwait(false);

                if (successfulSent)
                {
                    logger.Debug($"The event {eventName} was sent.");
                    logger.Debug(JsonConvert.SerializeObject(reportingEvent, Formatting.Indented) ?? string.Empty);
                    return;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"The error occurred during send reporting event {reportingEvent.EventName}-{reportingEvent.Timestamp}.");
            }

            // If loading the queue gave null, the event is not queued or saved.
            if (UnsentReportingEvents != null)
            {
                UnsentReportingEvents.Enqueue(reportingEvent);
                reportFileManager.SaveEventsToFile(UnsentReportingEvents);
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Saving before the timer and semaphore are torn down keeps pending events on
                    // disk.
                    if (UnsentReportingEvents != null)
                    {
                        reportFileManager.SaveEventsToFile(UnsentReportingEvents);
                    }

                    eventSenderTimer.Dispose();
                    // If a drain still holds the slot, it is released here; that drain's own later
                    // Release then meets a disposed semaphore and is caught.
                    if (sendingReportsAvailable.CurrentCount == 0)
                    {
                        sendingReportsAvailable.Release();
                    }

                    sendingReportsAvailable.Dispose();
                }

                disposedValue = true;
            }
        }

        private async void SendUnsentReports(object arg)
        {
            // Waits up to 100 ms on the timer thread, then skips this tick if another drain still
            // holds the slot.
            if (!sendingReportsAvailable.Wait(100))
            {
                return;
            }

            if (UnsentReportingEvents == null)
            {
                sendingReportsAvailable.Release();
                return;
            }

            try
            {
                // A failed event goes back to the tail, so order shifts: with A, B, C queued and A
                // failing, the queue becomes B, C, A.
                while (UnsentReportingEvents.TryDequeue(out var reportingEvent))
                {
                    try
                    {
                        var successfulSent= await Send(reportingEvent)
                            .ConfigureAwait(false);

                        if (!successfulSent)
                        {
                            UnsentReportingEvents.Enqueue(reportingEvent);
                            break;
                        }
                    }
                    catch (ReportException exception)
                    {
                        UnsentReportingEvents.Enqueue(reportingEvent);
                        logger.Error(exception);
                        // Both -1 values stop the timer, so no further periodic drains occur until
                        // it is changed again.
                        eventSenderTimer.Change(-1,-1);
                        break;
                    }
                    catch (Exception exception)
                    {
                        UnsentReportingEvents.Enqueue(reportingEvent);
                        logger.Error(exception, $"The error occurred during send the saved reporting event {reportingEvent.EventName}-{reportingEvent.Timestamp}");
                        break;
                    }
                }

                try
                {
                    // Writing the remaining queue removes the events just sent from the file.
                    reportFileManager.SaveEventsToFile(UnsentReportingEvents);
                }
                catch (Exception exception)
                {
                    logger.Error(exception, "The error occurred during delete successfully sent reporting events from temporary storage");
                }
            }
            finally
            {
                try
                {
                    sendingReportsAvailable.Release();
                }
                catch (ObjectDisposedException)
                {
                    // Dispose has already released and disposed the semaphore.
                }
            }
        }

        private async Task<bool> Send(ReportingEvent reportingEvent)
        {
            // Each call builds and disposes its own handler and client.
            using (var handler = new HttpClientHandler())
            using (var client = new HttpClient(handler))
            using (var content = new StringContent(JsonConvert.SerializeObject(reportingEvent), Encoding.UTF8, "application/json"))
            {
                var response = await client.PostAsync(reportUri, content)
                    .ConfigureAwait(false);

                return response.IsSuccessStatusCode;
            }
        }
    }
}
