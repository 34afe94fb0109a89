using System;
using System.Collections.Generic;
using System.Linq;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    /// <summary>
    /// Reports the domain names of the DNS responses the NetFilter driver sees while it is enabled.
    /// </summary>
    internal sealed class DnsMonitorModule : FirewallModuleBase, IDnsMonitorModule
    {
        private IDnsEvents dnsEvents;

        public DnsMonitorModule(IFirewallModuleContext context) : base(context)
        {
        }

        public event EventHandler<ValueEventArgs<List<string>>> DomainQueried;

        internal bool IsDnsMonitorEnabled => IsEnabled;

        internal override bool IsNetFilterModule => true;

        public override void Update(OperationalState state, Firewall firewall)
        {
        }

        protected override void OnEnable()
        {
            if (dnsEvents == null)
            {
                dnsEvents = Context.DnsEvents as IDnsEvents;
                dnsEvents.ResponseReceived += DnsEvents_ResponseReceived;
            }
        }

        protected override void OnDisable()
        {
            if (dnsEvents != null)
            {
                dnsEvents.ResponseReceived -= DnsEvents_ResponseReceived;
                dnsEvents = null;
            }
        }

        private void DnsEvents_ResponseReceived(object sender, ValueEventArgs<DnsResponse> e)
        {
            if (e.Value?.Questions.Count > 0)
            {
                DomainQueried?.Invoke(this, new ValueEventArgs<List<string>>(e.Value.Questions.ToList()));
            }
        }
    }
}
