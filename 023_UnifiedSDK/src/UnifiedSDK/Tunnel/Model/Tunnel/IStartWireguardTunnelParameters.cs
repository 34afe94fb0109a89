using System;
using System.Collections.ObjectModel;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Start parameters for WireGuard: a config text, service settings, logging, bridge nodes and
    /// adapter name.
    /// </summary>
    public interface IStartWireguardTunnelParameters : IStartTunnelParameters
    {
        /// <summary>
        /// The config used to establish the wireguard tunnel.
        /// </summary>
        string Config { get; }

        /// <summary>
        /// Service configuration
        /// </summary>
        ServiceConfiguration ServiceConfiguration { get; }

        /// <summary>
        /// A flag indicating whether logging is enabled.
        /// </summary>
        bool EnableLogging { get; }

        /// <summary>
        /// Read-only, so callers cannot change the node list through this interface.
        /// </summary>
        ReadOnlyCollection<Uri> PersonalBridgeNodes { get; }

        /// <summary>
        /// The Wireguard adapter name.
        /// </summary>
        string AdapterName { get; }
    }
}
