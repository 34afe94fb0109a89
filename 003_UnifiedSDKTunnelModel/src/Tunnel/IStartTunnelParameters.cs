/*
 * Holds the inputs for starting a tunnel: protocol, credentials, access token, and switches for
 * kill switch, IP-leak prevention, local network blocking and route-via-VPN.
 * IStartWireguardTunnelParameters extends it with a config string, a service configuration, a
 * logging switch, bridge node URIs and an adapter name.
 */
using System;
using System.Collections.ObjectModel;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public interface IStartTunnelParameters
    {
        Protocol Protocol { get; }

        Credentials Credentials { get; }

        bool EnableKillSwitch { get; }
        bool EnablePreventIpLeak { get; }
        bool BlockLocalNetworks { get; }

        bool RouteViaVpnEnabled { get; }

        string AccessToken { get; }
    }

    public interface IStartWireguardTunnelParameters : IStartTunnelParameters
    {
        string Config { get; }

        ServiceConfiguration ServiceConfiguration { get; }

        bool EnableLogging { get; }

        ReadOnlyCollection<Uri> PersonalBridgeNodes { get; }

        string AdapterName { get; }
    }
}
