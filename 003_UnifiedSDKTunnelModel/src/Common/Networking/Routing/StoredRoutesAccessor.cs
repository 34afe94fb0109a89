/*
 * Reads per-family interface info and the default gateway for an interface. It also keeps a record
 * of routed addresses in a DomainRoutesStorage, stored as text grouped by interface index, and
 * reads them back as parsed addresses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common.SplitTunneling;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Routing;

internal static class StoredRoutesAccessor
{
    internal static Dictionary<AddressFamily, (NetworkInterfaceManagementInfo, IPAddress)> GetAdapterInfo(NetworkInterfaceIndex adapterIndex)
    {
        var info = new Dictionary<AddressFamily, (NetworkInterfaceManagementInfo, IPAddress)>
        {
            { AddressFamily.InterNetwork,
                (
                    RoutingTable.GetInterfaceInfo(adapterIndex, AddressFamily.InterNetwork),
                    RoutingTable.GetDefaultGatewayAddress(adapterIndex, AddressFamily.InterNetwork)
                )
            }
        };

        // The IPv4 entry is always present, but the IPv6 entry only when the OS supports IPv6, so
        // callers must not assume it exists.
        if (Socket.OSSupportsIPv6)
        {
            info.Add(AddressFamily.InterNetworkV6,
                (
                   RoutingTable.GetInterfaceInfo(adapterIndex, AddressFamily.InterNetworkV6),
                   RoutingTable.GetDefaultGatewayAddress(adapterIndex, AddressFamily.InterNetworkV6)
                )
            );
        }
        return info;
    }

    internal static void AddRoute(DomainRoutesStorage storage, NetworkInterfaceIndex adapterIndex, IPAddress address)
    {
        // Stored indexes are plain ints, converted to NetworkInterfaceIndex for the comparison.
        var adapter = storage.Adapters.FirstOrDefault(x => (NetworkInterfaceIndex)x.AdapterIndex == adapterIndex);

        if (adapter == null)
        {
            adapter = new StoredDomainRouteAdapter
            {
                AdapterIndex = (int)adapterIndex
            };
            storage.Adapters.Add(adapter);
        }
        // Addresses are kept as IPAddress.ToString() text, the same form RemoveRoute matches
        // against and EnumerateRoutes parses back.
        adapter.IPAddresses.Add(address.ToString());
    }

    internal static void RemoveRoute(DomainRoutesStorage storage, NetworkInterfaceIndex adapterIndex, IPAddress address)
    {
        var adapter = storage.Adapters.FirstOrDefault(x => (NetworkInterfaceIndex)x.AdapterIndex == adapterIndex);

        if (adapter == null)
            return;
        adapter.IPAddresses.Remove(address.ToString());
        // An interface entry left without addresses is removed, so this method never leaves an
        // empty entry behind.
        if (adapter.IPAddresses.Count == 0)
            storage.Adapters.Remove(adapter);
    }

    /// <summary>
    /// Lazy iterator: storage is read only as the result is enumerated. Empty entries are skipped;
    /// any other text that is not an address makes IPAddress.Parse throw a FormatException partway
    /// through enumeration.
    /// </summary>
    internal static IEnumerable<(int AdapterIndex, IPAddress Address)> EnumerateRoutes(DomainRoutesStorage storage)
    {
        foreach (var adapter in storage.Adapters)
        {
            foreach (var ip in adapter.IPAddresses)
            {
                if (string.IsNullOrEmpty(ip))
                    continue;

                yield return (adapter.AdapterIndex, IPAddress.Parse(ip));
            }
        }
    }
}
