using System.Collections.Generic;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using ProxyServer = UnifiedSDK.Core.Model.ProxyServer;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Start parameters for the Hydra protocol, adding authentication, proxies, adapter, logging
    /// and config patch settings to the shared ones.
    /// </summary>
    public interface IStartHydraTunnelParameters : IStartTunnelParameters
    {
        /// <summary>
        /// Passed on as given; no format or encoding is defined here.
        /// </summary>
        string Hash { get; }

        /// <summary>
        /// Password that is used to authenticate remote peer access server.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Certificate
        /// </summary>
        string Certificate { get; }

        /// <summary>
        /// Proxy servers
        /// </summary>
        IEnumerable<ProxyServer> ProxyServers { get; }

        /// <summary>
        /// Adopter configuration
        /// </summary>
        AdapterConfiguration AdapterConfig { get; }

        /// <summary>
        /// path to log.txt file
        /// </summary>
        string LogFilePath { get; }

        /// <summary>
        /// Severity level of logging
        /// </summary>
        string Severity { get; }

        /// <summary>
        /// The config containing fireshield settings
        /// </summary>
        string HydraFireshieldConfig { get; }

        /// <summary>
        /// The patches to apply on top of the base Hydra config
        /// </summary>
        IEnumerable<string> ConfigPatches { get; }

        /// <summary>
        /// Should we try checking and applying remote config patches automatically
        /// </summary>
        bool ApplyRemoteConfigPatches { get; }
    }
}
