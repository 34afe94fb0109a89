/*
 * Serializable data holder for one server: its address, name, IPv4 and IPv6 text, country, integer
 * port and labels.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class ProvidedServer
    {
        public ProvidedServer()
        {
        }

        public string Address { get; set; }

        public string Name { get; set; }

        public string IPv4 { get; set; }

        public string IPv6 { get; set; }

        public string Country { get; set; }

        public int Port { get; set; }

        public ServerLabels Labels { get; set; }
    }
}
