/*
 * Is a firewall module whose RuleAction is read and written through Action.
 */
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface ILocalNetworkModule : IFirewallModule
    {
        RuleAction Action { get; set; }
    }
}
