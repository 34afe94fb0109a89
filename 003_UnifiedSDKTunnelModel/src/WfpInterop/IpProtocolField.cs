/*
 * Builds equality and inequality conditions on the IP protocol field. The ProtocolType is
 * converted to the single byte the native value holds, so ProtocolType.Tcp becomes 6.
 */
using System;
using System.Net.Sockets;
using UnifiedSDK.Core.Properties;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class IpProtocolField : Field
{
    internal IpProtocolField(Guid key, string name)
        : base(key, name)
    {
    }

    public static Condition operator ==(IpProtocolField field, ProtocolType value)
    {
        VerifyValue(value);

        return new MatchCondition(field, MatchType.Equal, WfpValue.Create((byte)value), value);
    }

    public static Condition operator !=(IpProtocolField field, ProtocolType value)
    {
        VerifyValue(value);

        return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create((byte)value), value);
    }

    /// <summary>
    /// Rejects numbers not named in ProtocolType, such as (ProtocolType)200, with
    /// ArgumentOutOfRangeException before any condition is created.
    /// </summary>
    internal static void VerifyValue(ProtocolType value)
    {
        if (!Enum.IsDefined(typeof(ProtocolType), value))
        {
            throw new ArgumentOutOfRangeException("value", ErrorMessages.ProtocolTypeMustBeValidKnownProtocolType);
        }
    }
}
