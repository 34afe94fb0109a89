using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents additional headers to use when connecting via a proxy server.
    /// </summary>
    [Serializable]
    public class ProxyServerHeaders
    {
        /// <summary>
        /// The proxy authorization header value to use when connecting.
        /// </summary>
        public string ProxyAuthorization { get; set; }
        /// <summary>
        /// Header type.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Header protocol.
        /// </summary>
        public string Protocol { get; set; }
    }
}
