using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents details about a proxy server.
    /// </summary>
    [Serializable]
    public class ProxyServer
    {
        /// <summary>
        /// The IPv4 to use when connecting.
        /// </summary>
        public string Ipv4 { get; set; }
        /// <summary>
        /// The IPv6 to use when connecting.
        /// </summary>
        public string Ipv6 { get; set; }
        /// <summary>
        /// The port to use when connecting.
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// The SNI to use when connecting.
        /// </summary>
        public string Sni { get; set; }
        /// <summary>
        /// Additional headers to use when connecting.
        /// </summary>
        public ProxyServerHeaders Headers { get; set; }
    }
}
