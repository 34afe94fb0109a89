/*
 * Converts partner tunnel settings into the StartHydraTunnelParameters the tunnel layer takes. It
 * builds the shared base parameters first, then sets the Hydra-specific values on top of them.
 */
using System;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace Foundation.Vpn.Hydra
{
    static class HydraPartnerTunnelParametersExtensions
    {
        public static StartHydraTunnelParameters ToStartHydraTunnelParameters(
                this HydraPartnerTunnelParameters source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // BlockLocalNetworks becomes a rule action: true gives RuleAction.Block for local
            // networks and false gives RuleAction.Allow.
            var baseParameters =
                new StartTunnelParameters
                {
                    Protocol = source.Protocol,
                    Credentials = source.Credentials,
                    EnableKillSwitch = source.EnableKillSwitch,
                    EnablePreventIpLeak = source.EnablePreventIpLeak,
                    RouteViaVpnEnabled = source.RouteViaVpnEnabled,
                    AccessToken = source.AccessToken,
                    LocalNetworks = source.BlockLocalNetworks
                        ? UnifiedSDK.Core.Model.Enums.RuleAction.Block
                        : UnifiedSDK.Core.Model.Enums.RuleAction.Allow
                };
            
            // The base object goes in through the constructor, and the Hydra fields are assigned
            // after it. Password comes from source.Credentials, the same object given to the base
            // parameters, and ProxyServers and AdapterConfig are assigned as references here, not
            // copied.
            return new StartHydraTunnelParameters(baseParameters)
            {
                Hash = source.Hash,
                Password = source.Password,
                Certificate = source.Certificate,
                ProxyServers = source.ProxyServers,
                AdapterConfig = source.AdapterConfig,
                LogFilePath = source.LogFilePath,
                Severity = source.Severity,
                HydraFireshieldConfig = source.HydraFireshieldConfig,
                ConfigPatches = source.ConfigPatches,
                ApplyRemoteConfigPatches = source.ApplyRemoteConfigPatches
            };
        }
    }
}
