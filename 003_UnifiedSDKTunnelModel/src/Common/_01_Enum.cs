/*
 * Two small enums: an on-off state and a rule action.
 */
namespace UnifiedSDK.Tunnel.Model.Common
{
    public enum State
    {
        Inactive,
        Active
    }

    public enum RuleAction
    {
        Nothing,
        Block,
        Permit
    }
}
