using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents details about a server location.
    /// </summary>
    [Serializable]
    public class ProvidedServer
    {
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Gets or sets the IPV4 Address.
        /// </summary>
        public string IPv4 { get; set; }
        /// <summary>
        /// Gets or sets the IPV6 Address.
        /// </summary>
        public string IPv6 { get; set; }
        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Gets or sets the labels.
        /// </summary>
        public ServerLabels Labels { get; set; }
    }
}
