using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Settings shared by every protocol's start parameters; each protocol interface extends this
    /// one.
    /// </summary>
    public interface IStartTunnelParameters
    {
        /// <summary>
        /// Initiated protocol
        /// </summary>
        Protocol Protocol { get; }

        /// <summary>
        /// The credencials.
        /// </summary>
        Credentials Credentials { get; }

        /// <summary>
        /// Enables kill switch
        /// </summary>
        bool EnableKillSwitch { get; }

        /// <summary>
        /// Enables prevent IP leak
        /// </summary>
        bool EnablePreventIpLeak { get; }

        /// <summary>
        /// Defines whether the local network should be blocked.
        /// </summary>
        bool BlockLocalNetworks { get; }

        /// <summary>
        /// Defines whether concrete application(s) should be routed via VPN.
        /// </summary>
        bool RouteViaVpnEnabled { get; }

        /// <summary>
        /// An <see cref="string"/> representing the access token for the tunnel.
        /// </summary>
        string AccessToken { get; }
    }
}
