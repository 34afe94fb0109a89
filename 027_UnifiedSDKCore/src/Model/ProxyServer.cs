/*
 * Serializable holder for one proxy endpoint: IPv4 and IPv6 text, a port kept as a string, an Sni
 * value and headers.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class ProxyServer
    {
        public ProxyServer()
        {
        }

        public string Ipv4 { get; set; }

        public string Ipv6 { get; set; }

        public string Port { get; set; }

        public string Sni { get; set; }

        public ProxyServerHeaders Headers { get; set; }
    }
}
