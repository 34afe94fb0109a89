/*
 * Builds equality and inequality conditions on a port field from a 16-bit unsigned port number.
 * For example, field == 443 yields an Equal condition with that value.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class PortField : Field
{
    internal PortField(Guid key, string name)
        : base(key, name)
    {
    }

    public static Condition operator ==(PortField field, ushort value)
    {
        return new MatchCondition(field, MatchType.Equal, WfpValue.Create(value), value);
    }

    public static Condition operator !=(PortField field, ushort value)
    {
        return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create(value), value);
    }
}
