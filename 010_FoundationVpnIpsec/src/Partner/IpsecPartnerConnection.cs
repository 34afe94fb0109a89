/*
 * Presents an IPsec tunnel as a partner VPN connection. It builds the connection info from the
 * tunnel provider, notifications, attempt info and session. It also creates a firewall rule
 * producer for the virtual adapter, but only when the ProvidedServersSelection feature is off;
 * otherwise the producer stays null. Dispose releases the producer and the info object once, then
 * calls the base.
 */
using Foundation.Annotations;
using Foundation.Backend;
using Foundation.Sdk.Features;
using Foundation.Vpn.Identity;
using Foundation.Vpn.Partner;
using NLog;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec;

namespace Foundation.Vpn.Ipsec.Partner
{
    internal sealed class IpsecPartnerConnection : PartnerConnection
    {
        /// <summary>
        /// Stays null when ProvidedServersSelection is enabled, which is why Dispose uses a
        /// null-conditional call.
        /// </summary>
        private IpsecFirewallRuleProducer _firewallRuleProducer;

        /// <summary>
        /// Guards this class's own cleanup so repeated Dispose calls release the producer and info
        /// only once.
        /// </summary>
        private bool _isDisposed;

        private readonly IVpnConnectionInfo _info;

        private readonly ILogger _logger;

        internal IpsecPartnerConnection(
            ITunnelProvider tunnelProvider,
            ITunnelNotifications notifications,
            IVpnConnectionAttemptInfo connectionAttemptInfo,
            IPsecSession sessionInfo,
            IIpsecConsumeFirewallRules firewallRules,
            IFeatureManager featureManager)
            : base(tunnelProvider, notifications)
        {
            _logger = LogManager.GetCurrentClassLogger();

            Check.NotNull(featureManager, nameof(featureManager));

            // Must be assigned before the producer is built, because Info reads _info to supply
            // the adapter id.
            _info = new IpsecPartnerConnectionInfo(tunnelProvider, notifications, connectionAttemptInfo, sessionInfo);

            if (!featureManager.IsFeatureEnabled(FeatureKey.ProvidedServersSelection))
            {
                _firewallRuleProducer = new IpsecFirewallRuleProducer(Info.VirtualNetworkAdapterId, firewallRules);
            }
        }

        public override IVpnConnectionInfo Info => _info;

        protected override ILogger Logger => _logger;

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _firewallRuleProducer?.Dispose();
                    (_info as System.IDisposable)?.Dispose();
                }

                _isDisposed = true;
            }

            // Runs on every call, including repeated ones; only the cleanup above is guarded by
            // the flag.
            base.Dispose(disposing);
        }
    }
}
