/*
 * Persists a queue of reporting events as indented JSON in one file under the configured reporting
 * data path, and reads them back. Reads and writes share one lock, and both log and swallow any
 * exception, so callers get an empty queue or a skipped save instead of an error.
 */
namespace UnifiedSDK.Tunnel.Reporting
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using UnifiedSDK.Tunnel.Model.Common;
    using UnifiedSDK.Tunnel.Model.Common.Storages;
    using UnifiedSDK.Tunnel.Model.Reporting.Model;

    internal sealed class ReportingEventStorage
    {
        /// <summary>
        /// The lock is per instance, so two instances using the same path do not exclude each
        /// other.
        /// </summary>
        private readonly object syncRoot;

        private readonly string filePath;

        private readonly ILogger<ReportingEventStorage> logger;

        public ReportingEventStorage(SdkConfiguration configuration, ILogger<ReportingEventStorage> logger)
        {
            syncRoot = new object();
            // The directory is created up front so later saves can write without checking for it.
            string directory = configuration.ReportingDataPath;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            filePath = Path.Combine(directory, "reporting.json");
            this.logger = logger;
        }

        internal ConcurrentQueue<ReportingEvent> LoadEvents()
        {
            ConcurrentQueue<ReportingEvent> events = new ConcurrentQueue<ReportingEvent>();
            try
            {
                lock (syncRoot)
                {
                    if (File.Exists(filePath))
                    {
                        // A file containing the JSON literal null falls back to an empty list,
                        // giving an empty queue.
                        foreach (var reportingEvent in JsonConvert.DeserializeObject<List<ReportingEvent>>(File.ReadAllText(filePath)) ?? new List<ReportingEvent>())
                        {
                            events.Enqueue(reportingEvent);
                        }

                        return events;
                    }
                }
            }
            catch (Exception error)
            {
                // The whole file is deserialized before anything is enqueued, so malformed JSON
                // yields an empty queue, not a partial one.
                logger.LogError(error, "Failed to read reporting events.");
            }

            return events;
        }

        internal void SaveEvents(ConcurrentQueue<ReportingEvent> events)
        {
            try
            {
                lock (syncRoot)
                {
                    // The queue is written as a JSON array in dequeue order, which is the order
                    // LoadEvents enqueues the events again.
                    FileStorage.WriteAllText(filePath, JsonConvert.SerializeObject(events, Formatting.Indented));
                }
            }
            catch (Exception error)
            {
                logger.LogError(error, "Failed to save reporting events.");
            }
        }
    }
}
