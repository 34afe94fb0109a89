/*
 * Is a firewall module that raises DomainQueried, passing a List<String> of domains with each
 * event.
 */
using System;
using System.Collections.Generic;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IDnsMonitorModule : IFirewallModule
    {
        event EventHandler<ValueEventArgs<List<String>>> DomainQueried;
    }
}
