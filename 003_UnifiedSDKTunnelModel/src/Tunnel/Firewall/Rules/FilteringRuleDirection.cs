namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

/// <summary>
/// Represents a filtering rule's direction.
/// </summary>
public enum FilteringRuleDirection
{
    /// <summary>
    /// None
    /// </summary>
    None,

    /// <summary>
    /// In
    /// </summary>
    In,

    /// <summary>
    /// Out
    /// </summary>
    Out,

    /// <summary>
    /// Both
    /// </summary>
    Both
}
