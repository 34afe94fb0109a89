/*
 * Builds conditions on the flags field. HasFlag matches when any given bit is set, AllFlags when
 * every given bit is set, and NoFlags when none is, each using the ConditionFlag value cast to
 * uint.
 */
namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class FlagsField : Field
{
    internal FlagsField(Guid key, string name) : base(key, name)
    {
    }

    public Condition HasFlag(ConditionFlag value)
    {
        return new MatchCondition(this, MatchType.AnyFlag, WfpValue.Create((uint)value), value);
    }

    public Condition AllFlags(ConditionFlag value)
    {
        return new MatchCondition(this, MatchType.AllFlags, WfpValue.Create((uint)value), value);
    }

    public Condition NoFlags(ConditionFlag value)
    {
        return new MatchCondition(this, MatchType.NoFlags, WfpValue.Create((uint)value), value);
    }
}
