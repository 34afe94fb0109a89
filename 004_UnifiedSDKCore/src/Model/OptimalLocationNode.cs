using System;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents a VPN location node which specifies an optimal location available for connection.
    /// </summary>
    [Serializable]
    public class OptimalLocationNode : VpnNode
    {
        /// <summary>
        /// Specifies whether this node represents an automatic optimal location or not.
        /// </summary>
        public override bool IsAutomatic => false;
        /// <summary>
        /// Gets the server representation. This is the value returned by the get credentials method and sent to Unified Api (for server and proxy server description type requests). Also used by the service.
        /// </summary>
        public override string ServerRepresentation => string.Empty;
    }
}
