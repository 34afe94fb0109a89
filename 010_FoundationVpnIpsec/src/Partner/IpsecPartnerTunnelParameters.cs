/*
 * Builds IKEv2 tunnel start parameters from a partner connection configuration.
 * CreateTunnelParameters copies the user name, password, optional server, option flags, profile
 * name and token into an intermediate object. ToStartIPsecTunnelParameters then turns that object
 * into the SDK start request, so callers create first and convert second.
 */
using System;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace Foundation.Vpn.Ipsec.Partner
{
    internal class IpsecPartnerTunnelParameters
    {
        public Credentials Credentials { get; set; } = new Credentials();

        public bool EnableKillSwitch { get; set; }

        public bool EnablePreventIpLeak { get; set; }

        public bool BlockLocalNetworks { get; set; }

        public bool RouteViaVpnEnabled { get; set; }

        public string AccessToken { get; set; }

        public string AdapterName { get; set; }

        /// <summary>
        /// Read-only and fixed, so every converted request carries IKEv2 whatever the configuration
        /// says.
        /// </summary>
        public Protocol Protocol => Protocol.IKEv2;
        
        public static IpsecPartnerTunnelParameters CreateTunnelParameters(
            IpsecPartnerConnectionConfiguration configuration,
            string profileName,
            string token)
        {
            var credentials = new Credentials
            {
                UserName = configuration.Credentials.UserName,
                UserPassword = configuration.Credentials.Password
            };
            // The server is optional; when it is null, the credentials go out with no server
            // entry. A missing IPv4 or IPv6 address stays null rather than being turned into a
            // string.
            if (configuration.Server != null)
            {
                credentials.Servers.Add(new UnifiedSDK.Core.Model.ProvidedServer
                {
                    Name = configuration.Server.Name,
                    Address = configuration.Server.Address,
                    IPv4 = configuration.Server.IPv4?.ToString(),
                    IPv6 = configuration.Server.IPv6?.ToString()
                });
            }

            // Local network access is inverted here and inverted back during conversion:
            // LocalNetworkAccess true gives BlockLocalNetworks false, which later becomes
            // RuleAction.Allow.
            return new IpsecPartnerTunnelParameters()
            {
                EnablePreventIpLeak = configuration.Options.EnableIPLeakPrevention,
                BlockLocalNetworks = !configuration.Options.LocalNetworkAccess,
                EnableKillSwitch = configuration.Options.KillSwitch,
                RouteViaVpnEnabled = configuration.Options.EnableRouteDomains,
                Credentials = credentials,
                AdapterName = profileName,
                AccessToken = token
            };
        }
    }

    internal static class IpsecPartnerTunnelParametersExtensions
    {
        public static StartIPsecTunnelParameters ToStartIPsecTunnelParameters(this IpsecPartnerTunnelParameters source)
        {
            // Fails before any SDK object is built when there is no source.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new StartIPsecTunnelParameters(new StartTunnelParameters
            {
                Protocol = source.Protocol,
                Credentials = source.Credentials,
                EnableKillSwitch = source.EnableKillSwitch,
                EnablePreventIpLeak = source.EnablePreventIpLeak,
                RouteViaVpnEnabled = source.RouteViaVpnEnabled,
                AccessToken = source.AccessToken,
                LocalNetworks = source.BlockLocalNetworks ? UnifiedSDK.Core.Model.Enums.RuleAction.Block : UnifiedSDK.Core.Model.Enums.RuleAction.Allow
            })
            {
                // The adapter name goes on the outer IPsec wrapper, not inside
                // StartTunnelParameters.
                AdapterName = source.AdapterName
            };
        }
    }
}
