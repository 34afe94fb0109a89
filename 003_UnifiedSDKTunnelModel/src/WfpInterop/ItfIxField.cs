/*
 * Builds equality and inequality conditions on this field from a 32-bit unsigned value, keeping
 * the number itself as the condition's display value.
 */
using System;
using UnifiedSDK.Core.Properties;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class ItfIxField : Field
{
    internal ItfIxField(Guid key, string name)
        : base(key, name)
    {
    }

    public static Condition operator ==(ItfIxField field, uint value)
    {
        return new MatchCondition(field, MatchType.Equal, WfpValue.Create(value), value);
    }

    public static Condition operator !=(ItfIxField field, uint value)
    {
        return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create(value), value);
    }
}
