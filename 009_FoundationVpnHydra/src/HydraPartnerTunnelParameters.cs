/*
 * Holds the settings for starting a partner Hydra tunnel, filled in through property setters and
 * later mapped into StartHydraTunnelParameters by the extension method. A few members are computed
 * or fixed rather than settable, so that mapping always sends the same values for them.
 */
using System.Collections.Generic;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;

namespace Foundation.Vpn.Hydra
{
    internal class HydraPartnerTunnelParameters
    {
        public HydraConfiguration HydraConfiguration { get; set; }

        public string Certificate { get; set; }

        public IEnumerable<ProxyServer> ProxyServers { get; set; }

        public AdapterConfiguration AdapterConfig { get; set; }

        public string LogFilePath { get; set; }

        public string Severity { get; set; }

        public Credentials Credentials { get; set; }

        public bool EnableKillSwitch { get; set; }

        public bool EnablePreventIpLeak { get; set; }

        public bool BlockLocalNetworks { get; set; }

        public bool RouteViaVpnEnabled { get; set; }

        public string Hash { get; set; }

        public string AccessToken { get; set; }

        /// <summary>
        /// Reads through Credentials, so this throws NullReferenceException if Credentials has been
        /// set to null after construction.
        /// </summary>
        public string Password => Credentials.UserPassword;

        public Protocol Protocol => Protocol.Hydra;

        /// <summary>
        /// The Fireshield config, config patches and remote-patch flag are fixed at null, null and
        /// false for this tunnel type.
        /// </summary>
        public string HydraFireshieldConfig => null;

        public IEnumerable<string> ConfigPatches => null;

        public bool ApplyRemoteConfigPatches => false;


        public HydraPartnerTunnelParameters()
        {
            Credentials = new Credentials();
        }
    }
}
