namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

/// <summary>
/// Represents a binding rule consumer.
/// </summary>
internal interface IBindingRuleConsumer
{
    /// <summary>
    /// Enables a rule consumer.
    /// </summary>
    void Enable();

    /// <summary>
    /// Disables a rule consumer.
    /// </summary>
    void Disable();

    /// <summary>
    /// Consumes the bindings.
    /// </summary>
    /// <param name="rules">The binding rules.</param>
    void Consume(IEnumerable<BindingRule> rules);

    /// <summary>
    /// Clears the consumed items.
    /// </summary>
    void Clear();
}
