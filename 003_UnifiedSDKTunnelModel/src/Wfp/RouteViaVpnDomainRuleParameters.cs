/*
 * Holds a remote address and a VPN adapter index as a value object. It compares and hashes on both
 * fields, so equal pairs collapse into one entry in hashed collections.
 */
using UnifiedSDK.Tunnel.Model.Common.Networking;
using System;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Wfp;

internal sealed class RouteViaVpnDomainRuleParameters : IEquatable<RouteViaVpnDomainRuleParameters>
{
    public RouteViaVpnDomainRuleParameters(IPAddress remoteAddress, NetworkInterfaceIndex vpnAdapterIndex)
    {
        RemoteAddress = remoteAddress;
        VpnAdapterIndex = vpnAdapterIndex;
    }

    public IPAddress RemoteAddress { get; }

    public NetworkInterfaceIndex VpnAdapterIndex { get; }

    public override bool Equals(object? obj)
    {
        // An object of any other runtime type compares unequal.
        if (obj is null || GetType() != obj.GetType())
        {
            return false;
        }

        var other = (RouteViaVpnDomainRuleParameters)obj;
        // The static object.Equals compares the addresses by value and treats two null addresses
        // as equal.
        return Equals(RemoteAddress, other.RemoteAddress) && VpnAdapterIndex == other.VpnAdapterIndex;
    }

    public override int GetHashCode()
    {
        // Combines the same two fields that Equals uses, so equal instances get equal hashes.
        return HashCode.Combine(RemoteAddress, VpnAdapterIndex);
    }

    public bool Equals(RouteViaVpnDomainRuleParameters? other)
    {
        return other is not null && Equals(RemoteAddress, other.RemoteAddress) && VpnAdapterIndex == other.VpnAdapterIndex;
    }
}
