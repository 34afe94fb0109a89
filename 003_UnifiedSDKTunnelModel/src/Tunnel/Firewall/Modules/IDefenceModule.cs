/*
 * Is a firewall module with a read-write IsRequired switch; IKillSwitchModule builds on it.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IDefenceModule : IFirewallModule
    {
        Boolean IsRequired { get; set; }
    }
}
