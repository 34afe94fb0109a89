using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a DNS server type and the label with which it is presented to the user.
    /// </summary>
    [Serializable]
    public class DnsServer
    {
        /// <summary>
        /// The DNS name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The label to use when presenting the DNS type to the user.
        /// </summary>
        public string Label { get; set; }
    }
}
