/*
 * Watches inbound DNS replies for a firewall context and passes each parsed response on to the
 * context's DNS events. Update drives the module: when the state is On it hooks the UDP receive
 * event, and otherwise it unhooks it. In both cases it brings a single inbound UDP port 53
 * filtering rule in line with Context.DnsEvents.IsFilteringRequired. While the module is
 * subscribed to IsFilteringRequiredChanged, later flips of that flag add or remove the rule
 * without another Update call. The dnsFilteringRule field is the only record of whether that rule
 * sits in FilteringRules.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Logging;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;
using UnifiedSDK.Tunnel.Model.Logging;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.Dns
{
    internal sealed class TunnelDnsWatcherModule : FirewallModuleBase
    {
        private const string MODULENAME = nameof(TunnelDnsWatcherModule);
        private readonly IServiceProvider serviceProvider;
        private readonly DnsPacketParser dnsPacketParser;
        private readonly ILogWriter logger;
        private IUdpEvents? udpEvents;
        /// <summary>
        /// Read by OnEnable, which hooks UDP events only when the last Update state was On.
        /// </summary>
        private OperationalState lastState;
        /// <summary>
        /// Non-null exactly while the rule created here is in FilteringRules; install and uninstall
        /// keep the two in step.
        /// </summary>
        private FilteringRule? dnsFilteringRule;
        private bool subscribedToIsFilteringRequiredChanged;
        private bool disposed;

        public TunnelDnsWatcherModule(IServiceProvider serviceProvider, IFirewallModuleContext context)
            : base(context)
        {
            this.serviceProvider = serviceProvider;
            dnsPacketParser = serviceProvider.GetRequiredService<DnsPacketParser>();
            logger = serviceProvider.GetRequiredService<LogWriterService>().GetLogger(MODULENAME);
        }

        internal override bool IsNetfilterModule => true;

        public override void Update(OperationalState state, Firewall firewall)
        {
            // Stored before Enable because OnEnable reads it.
            lastState = state;
            if (state == OperationalState.On)
            {
                Enable();
                UpdateDnsFilteringRule();
            }
            else
            {
                // Runs before the unsubscribe below because it subscribes as a side effect.
                // Unsubscribing last leaves the module detached once the state leaves On, while
                // the rule still follows IsFilteringRequired at this moment.
                UpdateDnsFilteringRule();
                Disable();
                UnsubscribeFromFilteringRequiredChanged();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The logger is released only on explicit disposal and only once; base.Dispose
                // runs on every call.
                if (disposing)
                {
                    logger.Dispose();
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }

        protected override void OnEnable()
        {
            if (lastState == OperationalState.On)
            {
                // A non-null udpEvents means the handler is already attached, so repeated enables
                // attach it only once.
                if (udpEvents == null)
                {
                    udpEvents = Context.UdpEvents as IUdpEvents;
                    udpEvents!.Receive += UdpEvents_Receive;
                }
            }
        }

        protected override void OnDisable()
        {
            if (udpEvents != null)
            {
                udpEvents.Receive -= UdpEvents_Receive;
                udpEvents = null;
            }
        }

        private void UpdateDnsFilteringRule()
        {
            EnsureSubscribedToIsFilteringRequiredChanged();

            // The first value is true when a rule is installed, the second when filtering is
            // required. Equal values mean the rule already matches, e.g. installed and required,
            // or absent and not required.
            var mustAddDnsFilteringRule = dnsFilteringRule != null;
            var mustRemoveDnsFilteringRule = Context.DnsEvents.IsFilteringRequired;
            if (mustAddDnsFilteringRule == mustRemoveDnsFilteringRule)
            {
                return;
            }

            // The two values differ here, so "required" means no rule exists yet and one is
            // installed, while "not required" means a rule is present and is removed; this is what
            // the guards in InstallFilter and UninstallFilter expect.
            if (mustRemoveDnsFilteringRule)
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

        private void DnsEvents_IsFilteringRequiredChanged(object? sender, EventArgs e)
        {
            UpdateDnsFilteringRule();
        }

        private void InstallFilter()
        {
            // Throws rather than adding a second rule, so FilteringRules holds at most one rule
            // from this module.
            if (dnsFilteringRule != null)
            {
                throw new InvalidOperationException("DSN filtering rules already installed.");
            }

            logger.Debug("Installing DNS filtering rule...");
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

            logger.Debug("Removing DNS filtering rule...");
            FilteringRules.Remove(dnsFilteringRule);
            dnsFilteringRule = null;
            OnRulesChanged();
        }

        private void UdpEvents_Receive(object? sender, ValueEventArgs<IUdpDataEventParameters> e)
        {
            // Only datagrams whose remote port is 53 are parsed; a null payload or any other port
            // is ignored.
            if (e.Value == null || e.Value.RemoteEndPoint.Port != 53)
            {
                return;
            }

            try
            {
                var response = dnsPacketParser.ParseResponse(e.Value.Data.Span);
                Context.DnsEvents.OnDnsResponseRecieved(response);
            }
            catch (InvalidDataException ex)
            {
                logger.Error("Error while parsing DNS response.", ex);
            }
        }

        private FilteringRule CreateDnsFilteringRule()
        {
            // Builds an inbound UDP rule for remote port 53 with the Filter flag, named after this
            // module.
            return Context.CreateFilteringRule(MODULENAME, "DNS watcher filter")
                .WithFilteringFlags(FilteringFlags.Filter)
                .WithProtocol(ProtocolType.Udp)
                .WithRemotePort(53)
                .WithDirection(FilteringRuleDirection.In)
                .Build(1000);
        }
    }
}
