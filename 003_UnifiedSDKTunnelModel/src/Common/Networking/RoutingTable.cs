/*
 * Reads and edits the system IP routing table through the native wrappers in UnsafeNativeMethods.
 * Lookups build a per-family snapshot with GetTable. In that snapshot, rows on down or
 * non-supporting adapters are dropped and each route's metric is raised by its interface's metric.
 * For each remote address, the lookup then picks the first reachable row whose interface is not
 * the excluded one. AddRoute and DeleteRoute build a forward-table row from a prefix, next hop and
 * interface and pass it to the native call. Interface settings are read or written per address
 * family, and native failures surface through ThrowIfError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Extensions;

using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    internal static class RoutingTable
    {
        /// <summary>
        /// Single-address form of GetPrimaryInterfaceForAddresses. It returns
        /// NetworkInterfaceIndex.Unknown when no row outside tunnelInterface reaches the address,
        /// or when the address is neither IPv4 nor IPv6.
        /// </summary>
        internal static NetworkInterfaceIndex GetPrimaryInterfaceForAddress( IPAddress remote, NetworkInterfaceIndex tunnelInterface )
        {
            var output = GetPrimaryInterfaceForAddresses( new[] { remote }, tunnelInterface );

            return output != null && output.TryGetValue( remote, out var index ) ? index : NetworkInterfaceIndex.Unknown;
        }

        internal static NetworkInterfaceIndex GetBestInterfaceForAddress( IPAddress remote )
        {
            return GetPrimaryInterfaceForAddress( remote, NetworkInterfaceIndex.Unknown );
        }

        /// <summary>
        /// Batch form of GetBestInterfaceForAddress, except that unmatched addresses are left out
        /// of the result rather than mapped to Unknown.
        /// </summary>
        internal static IDictionary<IPAddress, NetworkInterfaceIndex> GetBestInterfaceForAddresses( IEnumerable<IPAddress> remoteAddresses )
        {
            return GetPrimaryInterfaceForAddresses( remoteAddresses, NetworkInterfaceIndex.Unknown );
        }

        internal static IDictionary<IPAddress, NetworkInterfaceIndex> GetPrimaryInterfaceForAddresses( IEnumerable<IPAddress> remoteAddresses, NetworkInterfaceIndex tunnelInterface )
        {
            // Each family's table is fetched at most once per call, and only when an address of
            // that family appears, because GetTable queries every adapter and the whole forward
            // table.
            IEnumerable<Route> v4Table = null;
            IEnumerable<Route> v6Table = null;

            var output = new Dictionary<IPAddress, NetworkInterfaceIndex>();
            foreach ( var remote in remoteAddresses )
            {
                // Duplicate addresses are looked up once, and the first result stands.
                if ( output.ContainsKey( remote ) )
                    continue;

                // Families other than IPv4 and IPv6 get an empty table, so they never appear in
                // the output.
                var table = remote.AddressFamily switch
                            {
                                AddressFamily.InterNetwork   => v4Table ?? ( v4Table = GetTable( remote.AddressFamily ) ),
                                AddressFamily.InterNetworkV6 => v6Table ?? ( v6Table = GetTable( remote.AddressFamily ) ),
                                _                            => Array.Empty<Route>()
                            };

                // The table arrives ordered from GetTable, so the first reachable row wins. Rows
                // on tunnelInterface are skipped so that a route through the excluded interface is
                // never chosen.
                foreach ( var row in table )
                {
                    if ( (NetworkInterfaceIndex) row.InterfaceIndex == tunnelInterface )
                        continue;

                    if ( row.Reachable( remote ) )
                    {
                        output.Add( remote, (NetworkInterfaceIndex) row.InterfaceIndex );

                        break;
                    }
                }
            }

            return output;
        }

        internal static void AddRoute( IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex, int metric )
        {
            // Start from the defaults InitializeIpForwardEntry sets, so only the key fields and
            // the metric need filling in.
            UnsafeNativeMethods.InitializeIpForwardEntry( out var row );

            row.InterfaceIndex = (uint) interfaceIndex.Index;
            row.DestinationPrefix.Prefix = ConvertSocketAddress( destinationNetwork.Prefix );
            row.DestinationPrefix.PrefixLength = destinationNetwork.PrefixLength;
            row.NextHop = ConvertSocketAddress( gateway );
            // NETMGMT marks the route as a static, manually added route.
            row.Protocol = UnsafeNativeMethods.NL_ROUTE_PROTOCOL.NETMGMT;
            row.Metric = (uint) metric;

            // ThrowIfError turns a failing native result into an exception, so a rejected route is
            // not silently ignored.
            UnsafeNativeMethods.CreateIpForwardEntry2( ref row ).ThrowIfError();
        }

        internal static void DeleteRoute( IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex )
        {
            // The row is keyed by interface, destination prefix, next hop and the same protocol as
            // AddRoute. No metric is set, so the metric plays no part in this request.
            UnsafeNativeMethods.InitializeIpForwardEntry( out var row );

            row.InterfaceIndex = (uint) interfaceIndex.Index;
            row.DestinationPrefix.Prefix = ConvertSocketAddress( destinationNetwork.Prefix );
            row.DestinationPrefix.PrefixLength = destinationNetwork.PrefixLength;
            row.NextHop = ConvertSocketAddress( gateway );
            row.Protocol = UnsafeNativeMethods.NL_ROUTE_PROTOCOL.NETMGMT;

            UnsafeNativeMethods.DeleteIpForwardEntry2( ref row ).ThrowIfError();
        }

        internal static NetworkInterfaceManagementInfo GetInterfaceInfo( NetworkInterfaceIndex interfaceIndex, AddressFamily addressFamily )
        {
            // GetInterface throws through ThrowIfError when the interface has no entry for this
            // family.
            var row = GetInterface( interfaceIndex, addressFamily );

            return new NetworkInterfaceManagementInfo( row );
        }

        internal static IPAddress GetDefaultGatewayAddress( NetworkInterfaceIndex index, AddressFamily addressFamily )
        {
            // Only rows on the requested interface are scanned. A default route is recognised as a
            // zero-length prefix of the requested family whose prefix address is the unspecified
            // address.
            var rows = UnsafeNativeMethods.EnumIpForwardTable( addressFamily )
                                          .Where( p => p.InterfaceIndex == index.Index );

            foreach ( var row in rows )
            {
                var r = row;
                var destination = r.DestinationPrefix;
                var (si_family, prefixLength, prefix) =
                    (destination.Prefix.si_family, destination.PrefixLength, destination.Prefix);

                if ( prefixLength == 0 && si_family == (ushort) addressFamily )
                {
                    switch ( addressFamily )
                    {
                        case AddressFamily.InterNetwork:
                            var ipv4Address = prefix.Ipv4.sin_addr.ToIPAddress();
                            if ( ipv4Address.Equals( IPAddress.Any ) )
                            {
                                return r.NextHop.Ipv4.sin_addr.ToIPAddress();
                            }

                            break;

                        case AddressFamily.InterNetworkV6:
                            var ipv6Address = prefix.Ipv6.sin6_addr.ToIPAddress();
                            if ( ipv6Address.Equals( IPAddress.IPv6Any ) )
                            {
                                return r.NextHop.Ipv6.sin6_addr.ToIPAddress();
                            }

                            break;
                    }
                }
            }

            // With no default route on the interface, the unspecified address of the family is
            // returned, never null. Any family other than IPv4 yields IPv6Any.
            return addressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any;
        }

        internal static void DisableIgnoringDefaultRoutes( NetworkInterfaceIndex interfaceIndex, AddressFamily addressFamily )
        {
            // Only family and index are set, to address the interface, and DisableDefaultRoutes is
            // cleared to 0 before the entry is written back.
            UnsafeNativeMethods.InitializeIpInterfaceEntry( out var ipInterface );

            ipInterface.Family = (ushort) addressFamily;
            ipInterface.InterfaceIndex = (uint) interfaceIndex.Index;

            ipInterface.DisableDefaultRoutes = 0;

            UnsafeNativeMethods.SetIpInterfaceEntry( ref ipInterface ).ThrowIfError();
        }

        private static ReadOnlyCollection<Route> GetTable( AddressFamily family )
        {
            // GetInterface throws for an up adapter that lacks this family, so such adapters are
            // skipped.
            var component = family == AddressFamily.InterNetwork ? NetworkInterfaceComponent.IPv4 : NetworkInterfaceComponent.IPv6;
            // Maps each up, family-capable adapter's index to its interface metric. ToDictionary
            // throws if two adapters report the same index.
            var interfaceMetrics = NetworkInterfaceCatalog.SafeGetAllNetworkInterfaces()
                                                          .Where( p => p.IsUp() && p.Supports( component ) )
                                                          .ToDictionary( p => p.GetIndex().Index, p => GetInterface( p.GetIndex(), family ).Metric );

            switch ( family )
            {
                case AddressFamily.InterNetwork:
                    {
                        // Rows on interfaces missing from the map are dropped. Each remaining row
                        // becomes a Route whose metric is the row metric plus the interface
                        // metric, for example 256 + 25 = 281. The rows are then sorted by Route's
                        // own comparison in descending order, and duplicates, as judged by Route's
                        // equality, are removed.
                        return UnsafeNativeMethods.EnumIpForwardTable( AddressFamily.InterNetwork )
                                                  .Where( p => interfaceMetrics.ContainsKey( (int) p.InterfaceIndex ) )
                                                  .Select( ( row, rowNumber ) => new Route( rowNumber++, IPNetworkPrefix.Create( row.DestinationPrefix ), row.NextHop.ToIpAddress(), (int) row.InterfaceIndex, row.Metric + interfaceMetrics[( (int) row.InterfaceIndex )] ) )
                                                  .OrderByDescending( p => p )
                                                  .ToHashSet()
                                                  .ToList()
                                                  .AsReadOnly();
                    }
                case AddressFamily.InterNetworkV6:
                    {
                        return UnsafeNativeMethods.EnumIpForwardTable( AddressFamily.InterNetworkV6 )
                                                  .Where( p => interfaceMetrics.ContainsKey( (int) p.InterfaceIndex ) )
                                                  .Select( ( row, rowNumber ) => new Route( rowNumber++, IPNetworkPrefix.Create( row.DestinationPrefix ), row.NextHop.ToIpAddress(), (int) row.InterfaceIndex, row.Metric + interfaceMetrics[( (int) row.InterfaceIndex )] ) )
                                                  .OrderByDescending( p => p )
                                                  .ToHashSet()
                                                  .ToList()
                                                  .AsReadOnly();
                    }
                default:
                    throw new ArgumentException( "Supports only InterNetwork and InterNetworkV6.", nameof( family ) );
            }
        }

        private static UnsafeNativeMethods.MIB_IPINTERFACE_ROW GetInterface( NetworkInterfaceIndex interfaceIndex, AddressFamily addressFamily )
        {
            // Family and index form the lookup key. GetIpInterfaceEntry fills in the rest of the
            // row, including Metric, and a failed lookup throws.
            UnsafeNativeMethods.InitializeIpInterfaceEntry( out var row );

            row.Family = (ushort) addressFamily;
            row.InterfaceIndex = (uint) interfaceIndex.Index;

            UnsafeNativeMethods.GetIpInterfaceEntry( ref row ).ThrowIfError();

            return row;
        }

        private static UnsafeNativeMethods.SOCKADDR_INET ConvertSocketAddress( IPAddress address )
        {
            // The family is set both on the union and on the inner IPv4 or IPv6 struct, so the
            // native side reads a consistent family whichever view it uses.
            UnsafeNativeMethods.SOCKADDR_INET output = new();

            output.si_family = (ushort) address.AddressFamily;

            switch ( address.AddressFamily )
            {
                case AddressFamily.InterNetwork:
                    output.Ipv4.sin_addr = UnsafeNativeMethods.IN_ADDR.Create( address );
                    output.Ipv4.sin_family = output.si_family;
                    break;
                case AddressFamily.InterNetworkV6:
                    output.Ipv6.sin6_addr = UnsafeNativeMethods.IN6_ADDR.Create( address );
                    output.Ipv6.sin6_family = output.si_family;
                    break;
                default:
                    // Only IPv4 and IPv6 addresses can be converted; any other family throws
                    // NotSupportedException.
                    throw new NotSupportedException( $"Address family {address.AddressFamily} is not supported." );
            }

            return output;
        }
    }
}
