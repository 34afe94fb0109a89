namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

/// <summary>
/// Represents a filtering rule consumer.
/// </summary>
internal interface IFilteringRuleConsumer
{
    /// <summary>
    /// Enables filtering.
    /// </summary>
    void Enable();

    /// <summary>
    /// Disables filtering.
    /// </summary>
    void Disable();

    /// <summary>
    /// Consumes the rules.
    /// </summary>
    /// <param name="rules">The filtering rules.</param>
    void Consume(IEnumerable<FilteringRule> rules);

    /// <summary>
    /// Clears the consumed rules.
    /// </summary>
    void Clear();
}
