/*
 * Sends an exception report to a Sentry server as one envelope. TrackErrorAsync builds an error
 * log from the exception, device info and provider properties, then makes a list of items: an
 * envelope header, an event item, and one item per attachment file. SerializeJsonAndAttachments
 * turns each item into JSON or raw bytes and joins them with newlines; the event and attachment
 * items also use it to put a small header carrying the payload's byte length in front of the
 * payload. PostEnvelope sends the result over HTTPS, and any failure is logged and rethrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.IO.Abstractions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Extensions;
using Foundation.Common.IO;
using Foundation.Sentry.Model;
using Newtonsoft.Json;
using NLog;

namespace Foundation.Sentry
{
    /// <summary>
    /// Holds only readonly references, so each TrackErrorAsync call builds and sends its own
    /// envelope without shared mutable state.
    /// </summary>
    internal sealed class SentryTracker: ISentryTracker
    {
        private readonly IPropertiesProvider      _propertiesProvider;
        private readonly IDeviceInfoProvider      _deviceInfoProvider;
        private readonly IDeviceHashProvider      _deviceHashProvider;
        private readonly ISentryConstants         _sentryConstants;
        private static readonly Encoding     Utf8Encoding;
        /// <summary>
        /// A single UTF-8 newline byte, placed between envelope items as the separator.
        /// </summary>
        private static readonly byte[]       TrailingNewlineBytes;



        public SentryTracker(
            IDeviceHashProvider deviceHashProvider,
            IPropertiesProvider propertiesProvider,
            IDeviceInfoProvider deviceInfoProvider,
            ISentryConstants    sentryConstants)
        {
            _propertiesProvider = propertiesProvider.NotNull(nameof(propertiesProvider));
            _deviceInfoProvider = deviceInfoProvider.NotNull(nameof(deviceInfoProvider));
            _deviceHashProvider = deviceHashProvider.NotNull(nameof(deviceHashProvider));
            _sentryConstants    = sentryConstants;
        }

        static SentryTracker()
        {
            Utf8Encoding           = Encoding.UTF8;
            TrailingNewlineBytes   = Utf8Encoding.GetBytes("\n");
        }

        /// <summary>
        /// Never returns false: it returns true once the envelope is posted, and otherwise logs the
        /// exception and rethrows it. This includes HttpRequestException from a non-success
        /// response.
        /// </summary>
        public async Task<bool> TrackErrorAsync(ExceptionDto exception, bool fatal, IEnumerable<IFileInfo> attachments, IReadOnlyDictionary<string, object>? properties)
        {
            try
            {
                exception.NotNull(nameof(exception));

                // Used only as the envelope header's event id, formatted "N" as 32 hex digits
                // without hyphens.
                var processUid = Guid.NewGuid();
                // CreateErrorLog receives fatal, so ProcessName and AppLaunchTimestamp are set
                // only for fatal reports.
                var errorLog   = CreateErrorLog(exception, fatal);

                var items = new List<object>
                {
                    CreateHeader(processUid),
                    CreateEvent(errorLog, fatal, properties)
                };

                // Attachments are read one by one, in the order the caller enumerates them, and
                // each becomes its own item after the event.
                foreach (var file in attachments)
                {
                    items.Add(await ReadAttachment(file).ConfigureAwait(fatal));
                }

                // The list order, header then event then attachments, is the order of the
                // newline-separated lines in the posted body.
                var envelope = SerializeJsonAndAttachments(items.ToArray());

                await PostEnvelope(envelope).ConfigureAwait(false);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, nameof(TrackErrorAsync));
                throw;
            }
        }

        /// <summary>
        /// Builds the event JSON, whose root dictionary is the local named exception, then puts an
        /// Event item header with the body's byte length in front of it. The returned bytes are
        /// header JSON, a newline, then the body.
        /// </summary>
        private byte[] CreateEvent(ManagedErrorLog errorLog, bool fatal, IReadOnlyDictionary<string, object>? properties)
        {
            var exception = new Dictionary<string, object?>
            {
                {
                    "message", errorLog.Exception.Message
                }
            };

            // The mechanism string is the only place here where fatal and non-fatal reports
            // differ; processName and launchTime differ only through CreateErrorLog.
            exception.Add("mechanism", fatal ? "unhandledexception" : "appcenterevent");
            exception.Add("type", errorLog.Exception.Type);

            var item = new Dictionary<string, object?>
            {
                {
                    "id",           errorLog.Id
                },
                {
                    "processName",  errorLog.ProcessName
                },
                {
                    "architecture", errorLog.Architecture
                },
                {
                    "launchTime",   errorLog.AppLaunchTimestamp
                },
                {
                    "timestamp",    errorLog.Timestamp
                },
                {
                    "userId",       errorLog.UserId
                }
            };

            // Nested under the root "tags" key, this groups the provider's current properties with
            // the device info from the error log.
            var device = new Dictionary<string, object?>
            {
                {
                    "tags",  _propertiesProvider.GetProperties()
                },
                {
                    "device", errorLog.Device
                }
            };

            exception.Add("tags", device);
            exception.Add("exception", GetExceptions(errorLog.Exception));

            // The context combines the error log fields with the caller's properties through the
            // Merge extension, applied twice with different flag arguments.
            var mergedTags = item.Merge(properties, false);
            exception.Add("context", mergedTags.Merge(properties));

            // Length counts UTF-8 bytes, not characters: a message containing "é" adds 2 to Length
            // but only 1 to the string length.
            var jsonBody  = GetUtf8Bytes(SerializeJson(exception));
            var eventItem = new Event
            {
                Length = jsonBody.Length
            };

            return SerializeJsonAndAttachments(eventItem, jsonBody);
        }

        /// <summary>
        /// Collects the exception and all nested inner exceptions depth-first, parent before
        /// children, then reverses the list. Example: A with inners B and C, where B has inner D,
        /// is collected as A, B, D, C and returned as C, D, B, A.
        /// </summary>
        private static ExceptionData[] GetExceptions(ExceptionDto exception)
        {
            var collection = new List<ExceptionData>();

            GetExceptions(exception);

            void GetExceptions(ExceptionDto exception)
            {
                collection.Add(exception.ToException());

                if (exception.InnerExceptions is not null)
                {
                    foreach (var innerException in exception.InnerExceptions)
                    {
                        GetExceptions(innerException!);
                    }
                }
            }

            return Enumerable.Reverse(collection).ToArray();
        }

        /// <summary>
        /// Throws FormatException if the constant is not valid Base64; the caller receives the
        /// decoded text.
        /// </summary>
        private static string Base64DecodeString(string base64EncodedString)
        {
            var bytes = Convert.FromBase64String(base64EncodedString);

            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Timestamp, device and user id are always set. Process name and launch time are filled
        /// only when fatal is true.
        /// </summary>
        private ManagedErrorLog CreateErrorLog(ExceptionDto exception, bool fatal = false, IReadOnlyDictionary<string, object>? properties = null)
        {
            var mergedProperties = _propertiesProvider.GetProperties().Merge(properties, false);

            var errorLog = new ManagedErrorLog
            {
                Exception = exception,
                Timestamp = DateTime.Now,
                Device    = _deviceInfoProvider.DeviceInfo,
                UserId    = _deviceHashProvider.Value,

                Properties = mergedProperties
            };

            if (fatal)
            {
                // A missing ProcessName, or one that is not a string, becomes an empty string
                // rather than null.
                var processName = mergedProperties.TryGetValue("ProcessName", out var processNameValue) ? processNameValue as string ?? string.Empty : string.Empty;

                // Only a DateTime value is used; anything else falls back to the current UTC time
                // minus one second.
                var crashReportDate = mergedProperties.TryGetValue("CrashReportDate", out var crashReportDateValue) && crashReportDateValue is DateTime dateValue 
                    ? dateValue 
                    : DateTime.UtcNow - TimeSpan.FromSeconds(1);

                errorLog.ProcessName       = processName;
                errorLog.AppLaunchTimestamp =  crashReportDate;
            }


            return errorLog;
        }

        private Header CreateHeader(Guid eventId) => new()
        {
            EventId = eventId.ToString("N"),
            Dsn     = "https://" + Base64DecodeString(_sentryConstants.DsnPublicKey) + "@" + _sentryConstants.Address + "/" + _sentryConstants.ProjectId,
            SentAt  = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)
        };

        /// <summary>
        /// Creates and disposes a new handler and HttpClient on every call, with gzip and deflate
        /// responses decompressed automatically.
        /// </summary>
        private async Task PostEnvelope(byte[] envelope)
        {
            using var handler          = new HttpClientHandler();
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            using var httpClient       = new HttpClient(handler);
            using var payload          = new ByteArrayContent(envelope);
            payload.Headers.ContentType = new MediaTypeHeaderValue("application/x-sentry-envelope");

            // Posts to the project's envelope endpoint on the same address used in the header DSN.
            var uri = "https://" + _sentryConstants.Address + "/api/" + _sentryConstants.ProjectId + "/envelope/";
            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, uri);
            httpRequest.Content = payload;
            {
                var header = "Sentry sentry_version=7, sentry_key=" + Base64DecodeString(_sentryConstants.DsnPublicKey)!;
                httpRequest.Headers.Add("X-ENVELOPE-AUTH", header);
            }

            // EnsureSuccessStatusCode turns any non-2xx status into HttpRequestException, which
            // propagates to TrackErrorAsync's logging catch.
            try
            {
                (await httpClient.SendAsync(httpRequest).ConfigureAwait(false)).EnsureSuccessStatusCode();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the whole file into memory, then returns an attachment item header with the file
        /// name and byte count, a newline, and the raw file bytes.
        /// </summary>
        private static async Task<byte[]> ReadAttachment(IFileInfo file)
        {
            using var reader = file.OpenAsyncRead();
            // Convert.ToInt32 throws OverflowException for files larger than int.MaxValue bytes,
            // before any copying happens.
            using var stream = MemoryStreamManager.GetStream(Convert.ToInt32(reader.Length));

            await reader.CopyToAsync(stream).ConfigureAwait(false);
            var payload = stream.ToArray();

            var attachment = new AttachmentData
            {
                FileName = file.Name,
                Length   = payload.Length
            };

            return SerializeJsonAndAttachments(attachment, payload);
        }

        private static byte[] GetUtf8Bytes(string value)
        {
            return Utf8Encoding.GetBytes(value);
        }

        private static string SerializeJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Byte arrays are written as they are; anything else is serialized to JSON. A newline is
        /// appended after each item, and the last one is dropped by the Take below.
        /// </summary>
        private static byte[] SerializeJsonAndAttachments(params object[] items)
        {
            var itemBytes = new List<byte[]>(items.Length * 2);

            foreach (var item in items)
            {
                byte[]? bytes;

                if (item is byte[] bytePayload)
                {
                    bytes = bytePayload;
                }
                else
                {
                    var serializedItem = SerializeJson(item);
                    bytes = Utf8Encoding.GetBytes(serializedItem);
                }

                itemBytes.Add(bytes);
                itemBytes.Add(TrailingNewlineBytes);
            }

            // For items h, e and a, the list holds six entries, h \n e \n a \n, and Take keeps the
            // first five. With no items, Take(-1) yields nothing and the result is an empty array.
            return itemBytes.Take(itemBytes.Count - 1).SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// One logger is shared by all instances; it is used only to record failures in
        /// TrackErrorAsync before they are rethrown.
        /// </summary>
        private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
