namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

/// <summary>
/// A common interface for all binding rule converters.
/// </summary>
/// <typeparam name="TRule">
/// The converted rule type.
/// </typeparam>
internal interface IBindingRuleConverter<out TRule>
{
    /// <summary>
    /// Converts a rule.
    /// </summary>
    /// <param name="rule">The rule.</param>
    /// <returns>Converted rules.</returns>
    TRule[] Convert(BindingRule rule);
}
