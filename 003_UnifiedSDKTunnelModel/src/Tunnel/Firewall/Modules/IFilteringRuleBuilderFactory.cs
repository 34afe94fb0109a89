/*
 * Starts a filtering rule builder, tagged with a source and a description.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    internal interface IFilteringRuleBuilderFactory
    {
        IFilteringRuleBuilder CreateFilteringRule(String source, String description);
    }
}
