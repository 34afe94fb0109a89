/*
 * Read-only contracts for a session id and for the start parameters of three tunnel kinds, each
 * extending IStartTunnelParameters. The IPsec kind adds only an adapter name. The Hydra kind adds
 * credentials, proxies, adapter settings, logging, config patches and a flag for applying remote
 * patches. The OpenVPN kind adds a certificate, user credentials and a logging switch.
 */
using System;
using System.Collections.Generic;
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public interface ISessionInfo
    {
        Guid SessionId { get; }
    }

    public interface IStartIPsecTunnelParameters : IStartTunnelParameters
    {
        string AdapterName { get; }
    }

    public interface IStartHydraTunnelParameters : IStartTunnelParameters
    {
        string Hash { get; }
        string Password { get; }
        string Certificate { get; }
        IEnumerable<ProxyServer> ProxyServers { get; }
        AdapterConfiguration AdapterConfig { get; }
        string LogFilePath { get; }
        string Severity { get; }
        string HydraFireshieldConfig { get; }
        IEnumerable<string> ConfigPatches { get; }
        bool ApplyRemoteConfigPatches { get; }
    }

    public interface IStartOpenVpnTunnelParameters : IStartTunnelParameters
    {
        string Certificate { get; }
        string UserName { get; }
        string Password { get; }
        bool EnableLogging { get; }
    }
}
