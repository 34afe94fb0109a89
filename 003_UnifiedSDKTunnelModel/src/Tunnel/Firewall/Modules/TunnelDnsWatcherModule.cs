/*
 * Watches DNS replies while the tunnel is connected and the net filter is enabled. Update switches
 * the module on or off. It also keeps one inbound UDP filtering rule for remote port 53 in
 * FilteringRules, matching Context.DnsEvents.IsFilteringRequired. Once the module is enabled,
 * incoming UDP packets from port 53 are parsed into DnsResponse objects and passed to
 * Context.DnsEvents.OnDnsResponseRecieved. Update is the entry point: it records the state that
 * OnEnable reads, and while subscribed, each IsFilteringRequiredChanged re-runs the rule check
 * between Update calls.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Sockets;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    /// <summary>
    /// This module installs a filter for the DNS traffic and watches incoming UDP packets to find the DNS replies.
    /// The filter is installed or removed whenever the need for DNS filtering changes.
    /// When the module is enabled it subscribes to incoming UDP packets, takes those that come from port 53,
    /// parses them as DNS responses and raises an event to notify a listener.
    /// </summary>
    internal sealed class TunnelDnsWatcherModule : FirewallModuleBase
    {
        /// <summary>
        /// Passed as the owner name when the filtering rule is built.
        /// </summary>
        private const string MODULENAME = "TunnelDnsWatcherModule";

        #region Fields

        private readonly DnsPacketParser dnsPacketParser;
        private readonly ILogger<TunnelDnsWatcherModule> logger;

        /// <summary>
        /// Non-null exactly while UdpEvents_Receive is attached to it, so OnEnable and OnDisable
        /// use it as the subscription flag.
        /// </summary>
        private IUdpEvents udpEvents;
        /// <summary>
        /// Last state given to Update; OnEnable subscribes to UDP packets only when it is
        /// TunnelConnected.
        /// </summary>
        private OperationalState lastState;
        /// <summary>
        /// Null means no rule is installed; the install and uninstall paths use it both as the
        /// installed flag and as the handle to remove.
        /// </summary>
        private FilteringRule dnsFilteringRule;
        /// <summary>
        /// Keeps the IsFilteringRequiredChanged handler from being attached twice, which would run
        /// the rule check twice per change.
        /// </summary>
        private bool subscribedToIsFilteringRequiredChanged;

        #endregion

        #region Constructor("universe" of the class)

        public TunnelDnsWatcherModule(IServiceProvider serviceProvider, IFirewallModuleContext context) : base(context)
        {
            // GetRequiredService throws if the service is not registered, so a missing parser or
            // logger fails here at construction.
            dnsPacketParser = serviceProvider.GetRequiredService<DnsPacketParser>();
            logger = serviceProvider.GetRequiredService<ILogger<TunnelDnsWatcherModule>>();
        }

        #endregion

        #region Properties

        internal override bool IsNetFilterModule => true;

        #endregion

        #region Public methods

        public override void Update(OperationalState state, Firewall firewall)
        {
            // Stored before Enable so that OnEnable's check sees the current state.
            lastState = state;
            // Both branches run UpdateDnsFilteringRule, so whether the rule is installed follows
            // IsFilteringRequired, not the tunnel state. The else branch also stops listening for
            // its changes, so later changes wait for the next Update.
            if (state == OperationalState.TunnelConnected && SdkProvider.NetFilterSdkProvider.IsNetFilterEnabled)
            {
                Enable();
                UpdateDnsFilteringRule();
                return;
            }
            UpdateDnsFilteringRule();
            Disable();
            UnsubscribeFromFilteringRequiredChanged();
        }

        #endregion

        #region Protected methods

        protected override void OnEnable()
        {
            // The null check keeps a repeated enable from adding the Receive handler a second
            // time.
            if (lastState == OperationalState.TunnelConnected && udpEvents == null)
            {
                udpEvents = Context.UdpEvents as IUdpEvents;
                udpEvents.Receive += UdpEvents_Receive;
            }
        }

        protected override void OnDisable()
        {
            if (udpEvents != null)
            {
                udpEvents.Receive -= UdpEvents_Receive;
                // Cleared so that the next OnEnable subscribes again.
                udpEvents = null;
            }
        }

        #endregion

        #region Private methods

        private void UpdateDnsFilteringRule()
        {
            EnsureSubscribedToIsFilteringRequiredChanged();

            bool filterRuleRequired = Context.DnsEvents.IsFilteringRequired;
            bool filterInstalled = dnsFilteringRule != null;
            // Required true with no rule installs; required false with a rule uninstalls; equal
            // values return here, so the exceptions in InstallFilter and UninstallFilter are not
            // reached from this path.
            if (filterInstalled == filterRuleRequired)
            {
                return;
            }

            if (filterRuleRequired)
            {
                InstallFilter();
            }
            else
            {
                UninstallFilter();
            }
        }

        private void EnsureSubscribedToIsFilteringRequiredChanged()
        {
            if (!subscribedToIsFilteringRequiredChanged)
            {
                Context.DnsEvents.IsFilteringRequiredChanged += DnsEvents_IsFilteringRequiredChanged;
                subscribedToIsFilteringRequiredChanged = true;
            }
        }

        private void UnsubscribeFromFilteringRequiredChanged()
        {
            if (subscribedToIsFilteringRequiredChanged)
            {
                Context.DnsEvents.IsFilteringRequiredChanged -= DnsEvents_IsFilteringRequiredChanged;
                subscribedToIsFilteringRequiredChanged = false;
            }
        }

        private void DnsEvents_IsFilteringRequiredChanged(object sender, EventArgs e)
        {
            UpdateDnsFilteringRule();
        }

        private void InstallFilter()
        {
            if (dnsFilteringRule != null)
            {
                throw new InvalidOperationException("DSN filtering rules already installed.");
            }

            logger.LogDebug("Installing DNS filtering rule...");
            dnsFilteringRule = CreateDnsFilteringRule();
            FilteringRules.Add(dnsFilteringRule);
            OnRulesChanged();
        }

        private void UninstallFilter()
        {
            if (dnsFilteringRule == null)
            {
                throw new InvalidOperationException("DNS Filtering rules already uninstalled.");
            }

            logger.LogDebug("Removing DNS filtering rule...");
            FilteringRules.Remove(dnsFilteringRule);
            dnsFilteringRule = null;
            OnRulesChanged();
        }

        private void UdpEvents_Receive(object sender, ValueEventArgs<IUdpDataEventParameters> e)
        {
            // DNS servers reply from port 53, so null payloads and packets from any other remote
            // port are ignored.
            if (e.Value == null || e.Value.RemoteEndPoint.Port != 53)
            {
                return;
            }

            // Only InvalidDataException is caught and logged; any other exception from the parser
            // or the event listeners leaves this handler.
            try
            {
                DnsResponse dnsResponse = dnsPacketParser.ParseResponse(e.Value.Data.Span);
                Context.DnsEvents.OnDnsResponseRecieved(dnsResponse);
            }
            catch (InvalidDataException ex)
            {
                logger.LogError(ex, "Error while parsing DNS response.");
            }
        }

        private FilteringRule CreateDnsFilteringRule()
        {
            // Filters inbound UDP whose remote port is 53, the same packets UdpEvents_Receive
            // accepts.
            return Context
                .CreateFilteringRule(MODULENAME, "DNS watcher filter")
                .WithFilteringFlags(FilteringFlags.Filter)
                .WithProtocol(ProtocolType.Udp)
                .WithRemotePort(53)
                .WithDirection(FilteringRuleDirection.In)
                .Build(1000);
        }

        #endregion
    }
}
