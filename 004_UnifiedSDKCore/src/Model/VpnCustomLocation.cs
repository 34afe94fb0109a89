using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a VPN location node which specifies a custom location available for connection.
    /// </summary>
    [Serializable]
    public class VpnCustomLocation : VpnNode
    {
        /// <summary>
        /// The location to connect to.
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// The location to connect to when selecting a custom proxy (if possible, else use the location).
        /// </summary>
        public string ProxyLocation { get; set; }
        /// <summary>
        /// Specifies whether to use an optimal proxy server rather than a specific one or not.
        /// </summary>
        public bool ProxyOptimal { get; set; }
        /// <summary>
        /// Gets the server representation. This is the value returned by the get credentials method and sent to Unified Api (for server and proxy server description type requests). Also used by the service.
        /// </summary>
        public override string ServerRepresentation => this.Location;
    }
}
