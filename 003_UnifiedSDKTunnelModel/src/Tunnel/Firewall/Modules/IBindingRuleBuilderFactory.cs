/*
 * Starts a binding rule builder, tagged with a source string.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    internal interface IBindingRuleBuilderFactory
    {
        IBindingRuleBuilder CreateBindingRule(String source);
    }
}
