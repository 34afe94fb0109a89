/*
 * Represents an IP address filter field whose ==, != and In members build MatchCondition objects
 * instead of comparing values, so filter conditions can be written as expressions. Each condition
 * carries the native value from WfpValue plus the original address or prefix, which MatchCondition
 * uses only for its text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Core.Properties;
using UnifiedSDK.Tunnel.Model.Common.Networking;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class IpAddr : Field
{
    internal IpAddr(Guid key, string name)
        : base(key, name)
    {
    }

    public static Condition operator ==(IpAddr field, IPAddress address)
    {
        return new MatchCondition(field, MatchType.Equal, WfpValue.Create(address), address);
    }

    public static Condition operator !=(IpAddr field, IPAddress address)
    {
        return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create(address), address);
    }

    public Condition In(IPAddress address, byte prefix)
    {
        if (address.AddressFamily == AddressFamily.InterNetwork)
        {
            return new MatchCondition(
                field: this,
                matchType: MatchType.Equal,
                value: WfpValue.CreateIpRangeV4(address, prefix),
                sourceValue: IPNetworkPrefix.Create(address, prefix));
        }

        if (address.AddressFamily == AddressFamily.InterNetworkV6)
        {
            return new MatchCondition(
                field: this,
                matchType: MatchType.Equal,
                value: WfpValue.CreateIpRangeV6(address, prefix),
                sourceValue: IPNetworkPrefix.Create(address, prefix));
        }

        throw new ArgumentOutOfRangeException(nameof(address), address, ErrorMessages.AddressFamilyIsNotSupported);
    }
}
