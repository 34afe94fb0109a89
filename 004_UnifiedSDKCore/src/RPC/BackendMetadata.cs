using System;
using System.Net;

namespace UnifiedSDK.Core.RPC
{
    /// <summary>
    /// Metadata from SDK Web backend, which can be used to build advanced diagnostic report from the user service and the vpn service.
    /// </summary>
    [Serializable]
    public class BackendMetadata
    {
        /// <summary>
        /// Every field may be absent; the nullable ones stay null when the backend reports no
        /// status code or duration.
        /// </summary>
        public string RequestId { get; set; }
        public HttpStatusCode? StatusCode { get; set; }
        public string RequestUri { get; set; }
        public TimeSpan? Duration { get; set; }
    }
}
