/*
 * Carries the report of one connection attempt; the DataMember names set its serialized keys.
 * ConnectionTrackingService fills it in stages: identity fields at begin, then protocol, server
 * and traffic while the attempt runs, then duration and error fields at the end, before it is
 * flattened with ToReadOnlyDictionary.
 */
using System.Runtime.Serialization;
using UnifiedSDK.Tunnel.Model.Reporting.Model;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Tracking
{
    [DataContract]
    public class ConnectionEvent : BaseEvent
    {
        [DataMember(Name = "attempt_id")]
        public string AttemptID { get; set; }

        [DataMember(Name = "protocol")]
        public string Protocol { get; set; }

        [DataMember(Name = "session_id")]
        public string SessionId { get; set; }

        [DataMember(Name = "server_ip")]
        public string ServerIp { get; set; }

        [DataMember(Name = "server_country")]
        public string ServerCountry { get; set; }

        /// <summary>
        /// Milliseconds from BeginOperation to EndOperation, taken from the attempt's stopwatch.
        /// </summary>
        [DataMember(Name = "duration")]
        public long? Duration { get; set; }

        [DataMember(Name = "bytes_in")]
        public long BytesIn { get; set; }

        [DataMember(Name = "bytes_out")]
        public long BytesOut { get; set; }

        [DataMember(Name = "error")]
        public string Error { get; set; }

        /// <summary>
        /// The integer value of the OperationalError; Error holds its name.
        /// </summary>
        [DataMember(Name = "error_code")]
        public int ErrorCode { get; set; }

        [DataMember(Name = "error_message")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// A ConnectionErrorCategory value mapped from the error.
        /// </summary>
        [DataMember(Name = "category")]
        public int Category { get; set; }

        [DataMember(Name = "connection_log")]
        public string ConnectionLog { get; set; }
    }
}
