/*
 * Stores reporting events as one JSON file called "reports" inside the configured reporting data
 * directory, and creates that directory when the object is constructed. ReadEventsFromFile reads
 * the whole file into a new queue. SaveEventsToFile serializes the given queue and writes it
 * through FileStorage.Save. Both methods take the same per-instance lock, so reads and writes made
 * through one instance never overlap. Both log any exception and swallow it instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Reporting.Model;

namespace UnifiedSDK.Tunnel.Model.Reporting
{
    internal sealed class ReportFileManager
    {
        private readonly string reportsFilePath;
        private readonly ILogger<ReportFileManager> logger;
        private readonly object fileLock = new object();

        public ReportFileManager(SdkConfiguration configuration, ILogger<ReportFileManager> logger)
        {
            var dataPath = configuration.ReportingDataPath;

            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }

            // Every read and save goes to this single fixed path, so each save writes the whole
            // event set.
            reportsFilePath = Path.Combine(dataPath, "reports");
            this.logger = logger;
        }

        /// <summary>
        /// Returns an empty queue when the file does not exist, when the JSON is the literal null,
        /// or when reading or parsing throws, so callers never receive null.
        /// </summary>
        internal ConcurrentQueue<ReportingEvent> ReadEventsFromFile()
        {
            var events = new ConcurrentQueue<ReportingEvent>();

            try
            {
                lock (fileLock)
                {
                    if (File.Exists(reportsFilePath))
                    {
                        var json = File.ReadAllText(reportsFilePath);
                        // DeserializeObject returns null for a file holding the JSON null, and the
                        // fallback turns that into an empty list.
                        var eventsFromFile = JsonConvert.DeserializeObject<List<ReportingEvent>>(json) ?? new List<ReportingEvent>();

                        foreach (var evt in eventsFromFile)
                        {
                            events.Enqueue(evt);
                        }
                        return events;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "The error occurred during reading the reporting events from file.");
            }
            return events;
        }

        internal void SaveEventsToFile(ConcurrentQueue<ReportingEvent> events)
        {
            try
            {
                lock (fileLock)
                {
                    // The ConcurrentQueue enumerator is a moment-in-time snapshot, so events
                    // enqueued while serialization runs are not written by this call.
                    FileStorage.Save(reportsFilePath, JsonConvert.SerializeObject(events, Formatting.Indented));
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "The error occurred during saving the reporting events to file.");
            }
        }
    }
}
