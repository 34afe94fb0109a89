/*
 * Builds match conditions on the packet direction field. The == and != operators compare the field
 * with a Direction value cast to uint, and pass the enum itself as MatchCondition's last argument.
 */
namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class DirectionField : Field
{
    internal DirectionField(Guid key, string name) : base(key, name)
    {
    }

    public static Condition operator ==(DirectionField field, Direction value)
    {
        return new MatchCondition(field, MatchType.Equal, WfpValue.Create((uint)value), value);
    }

    public static Condition operator !=(DirectionField field, Direction value)
    {
        return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create((uint)value), value);
    }
}
