using System.Runtime.Serialization;
using UnifiedSDK.Tunnel.Model.Reporting.Model;

namespace UnifiedSDK.Tunnel.Model.Configuration.Tracking
{
    /// <summary>
    /// Model for configuration API tracking.
    /// </summary>
    [DataContract]
    public class ConfigurationEvent : BaseEvent
    {
        /// <summary>
        /// Instance's attempt UUID.
        /// Applied for Attempt and SDK task phases.
        /// </summary>
        [DataMember(Name = "attempt_id")]
        public string AttemptID { get; set; }

        /// <summary>
        /// Reason that triggered the SDK task. Examples: vpn_connect, session_start, api_request_success, api_request_failure.
        /// Applied for Attempt and SDK task phases.
        /// </summary>
        [DataMember(Name = "reason")]
        public string Reason { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "server_domain")]
        public string ServerDomain { get; set; }

        [DataMember(Name = "endpoint")]
        public string Endpoint { get; set; }

        /// <summary>
        /// Milliseconds. Null until set from the response or the stopwatch, which tells
        /// EndOperation whether to use the stopwatch.
        /// </summary>
        [DataMember(Name = "duration")]
        public long? Duration { get; set; }

        [DataMember(Name = "api_content")]
        public string ApiContent { get; set; }

        /// <summary>
        /// A non-empty value marks the event as already describing a failure.
        /// </summary>
        [DataMember(Name = "error_message")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Holds an (int)ConfigurationErrorCode value.
        /// </summary>
        [DataMember(Name = "error_code")]
        public int ErrorCode { get; set; }

        [DataMember(Name = "status_code")]
        public int StatusCode { get; set; }

        /// <summary>
        /// HTTP status of the response, or 0 for a client-side failure.
        /// </summary>
        [DataMember(Name = "status")]
        public int Status { get; set; }

        [DataMember(Name = "api_id")]
        public string ApiRequestID { get; set; }

        /// <summary>
        /// Configuration Details from the payload (Name:Version)
        /// </summary>
        [DataMember(Name = "details")]
        public string Details { get; set; }
    }
}
