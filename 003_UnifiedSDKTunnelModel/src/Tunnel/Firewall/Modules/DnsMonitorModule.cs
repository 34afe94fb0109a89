/*
 * Raises DomainQueried with the question names of incoming DNS replies while the module is
 * enabled. The constructor adds one filtering rule to the base class's FilteringRules: inbound UDP
 * with remote port 53, built with 1000. OnEnable subscribes to the context's UDP receive event and
 * OnDisable unsubscribes, so replies reach the parser only between Enable and Disable. Update is
 * empty, so tunnel state changes do not affect this module.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    /// <summary>
    /// Reports the domain names of the DNS responses the NetFilter driver sees while it is enabled.
    /// It runs while the tunnel is off, so it filters and parses the DNS replies itself; the
    /// firewall hands its rule to the driver only while the module is enabled.
    /// </summary>
    internal sealed class DnsMonitorModule : FirewallModuleBase, IDnsMonitorModule
    {
        private readonly DnsPacketParser dnsPacketParser;
        private IUdpEvents udpEvents;

        public DnsMonitorModule(IFirewallModuleContext context, DnsPacketParser dnsPacketParser) : base(context)
        {
            this.dnsPacketParser = dnsPacketParser;
            // The rule only selects what the driver passes on; the receive handler still checks
            // the remote port itself before parsing.
            FilteringRules.Add(context.CreateFilteringRule(nameof(DnsMonitorModule), "DNS monitor filter")
                .WithFilteringFlags(FilteringFlags.Filter)
                .WithProtocol(ProtocolType.Udp)
                .WithRemotePort(53)
                .WithDirection(FilteringRuleDirection.In)
                .Build(1000));
        }

        public event EventHandler<ValueEventArgs<List<string>>> DomainQueried;

        internal bool IsDnsMonitorEnabled => IsEnabled;

        internal override bool IsNetFilterModule => true;

        public override void Update(OperationalState state, Firewall firewall)
        {
        }

        protected override void OnEnable()
        {
            // Subscribing only while the field is null keeps a repeated OnEnable from attaching
            // the handler twice.
            if (udpEvents == null)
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
                // Clearing the field lets a later OnEnable subscribe again.
                udpEvents = null;
            }
        }

        private void UdpEvents_Receive(object sender, ValueEventArgs<IUdpDataEventParameters> e)
        {
            // A reply comes from the server's port 53, so the remote end point is checked; a null
            // value or any other port is ignored.
            if (e.Value == null || e.Value.RemoteEndPoint.Port != 53)
            {
                return;
            }

            try
            {
                // An InvalidDataException from parsing is swallowed below, so a malformed packet
                // drops only that one event.
                var response = dnsPacketParser.ParseResponse(e.Value.Data.Span);
                // A response without questions raises nothing; listeners get a new list built from
                // the question names.
                if (response.Questions.Count > 0)
                {
                    DomainQueried?.Invoke(this, new ValueEventArgs<List<string>>(response.Questions.ToList()));
                }
            }
            catch (InvalidDataException) { }
        }
    }
}
