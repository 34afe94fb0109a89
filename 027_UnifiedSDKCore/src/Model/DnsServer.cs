/*
 * Serializable data holder for a DNS server's name and label strings.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class DnsServer
    {
        public DnsServer()
        {
        }

        public string Name { get; set; }

        public string Label { get; set; }
    }
}
