/*
 * Adds and deletes single-address routes that go through the default gateway of the current
 * primary network interface, and records each routed address as text in the persisted
 * ByPassDomainsStorage so CleanAllRoutes can later remove them all. The gateway address and
 * interface metric per address family are looked up once and cached until the primary interface
 * changes. AddRoute and DeleteRoute do nothing while the primary interface is unknown. The tunnel
 * provider is resolved from the service provider on first use and reused after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Logging;
using UnifiedSDK.Tunnel.Model.Common.BypassDomain;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Logging;
using UnifiedSDK.Tunnel.Model.Tunnel;


namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    internal sealed class StaticRouteService
    {
        private readonly IServiceProvider serviceProvider;
        private readonly ByPassDomainsStorage domainStorage;
        private readonly ILogWriter logger;
        private TunnelProvider tunnelProvider;
        /// <summary>
        /// Filled from the primary interface of that moment and reused while that interface stays primary.
        /// Only GetAdapterInfo assigns it.
        /// </summary>
        private Dictionary<AddressFamily, (NetworkInterfaceManagementInfo iface, IPAddress address)> adapterInfo;
        /// <summary>
        /// The interface whose data adapterInfo holds; compared with the current primary interface
        /// to detect a change.
        /// </summary>
        private NetworkInterfaceIndex adapterInfoInterface;

        public StaticRouteService(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            domainStorage = serviceProvider.GetRequiredService<ByPassDomainsStorage>();
            logger = serviceProvider.GetRequiredService<LogWriterService>().GetLogger(nameof(StaticRouteService));
        }

        private TunnelProvider TunnelProvider => tunnelProvider ??= serviceProvider.GetRequiredService<TunnelProvider>();
        /// <summary>
        /// Returns the cached table only when it exists and was built for the interface that is
        /// primary now; otherwise GetAdapterInfo rebuilds it, so any indexer access below may
        /// trigger a rebuild.
        /// </summary>
        private Dictionary<AddressFamily, (NetworkInterfaceManagementInfo iface, IPAddress address)> AdapterInfo =>
            adapterInfo != null && adapterInfoInterface == TunnelProvider.PrimaryNetworkInterface ? adapterInfo : GetAdapterInfo();

        /// <summary>
        /// Installs a route for the prefix from IPNetworkPrefix.CreateDirect via the gateway and
        /// metric of the address's family, then appends the address to storage and saves.
        /// Unsupported families are logged and throw NotSupportedException before storage is
        /// touched.
        /// </summary>
        internal void AddRoute(IPAddress address)
        {
            NetworkInterfaceIndex currentInterface = TunnelProvider.PrimaryNetworkInterface;

            // With no known primary interface nothing is routed or recorded, and the call returns
            // without error.
            if(currentInterface == NetworkInterfaceIndex.Unknown)
                return;

            if (address.IsIpV4())
            {
                RoutingTable.AddRoute(IPNetworkPrefix.CreateDirect(address), 
                    AdapterInfo[AddressFamily.InterNetwork].address, 
                    currentInterface, 
                    AdapterInfo[AddressFamily.InterNetwork].iface.Metric);
            }
            else if (address.IsIpV6())
            {
                // The InterNetworkV6 entry exists only if Socket.OSSupportsIPv6 was true when the
                // cache was built; otherwise this lookup throws KeyNotFoundException.
                RoutingTable.AddRoute(IPNetworkPrefix.CreateDirect(address),
                    AdapterInfo[AddressFamily.InterNetworkV6].address,
                    currentInterface,
                    AdapterInfo[AddressFamily.InterNetworkV6].iface.Metric);
            }
            else
            {
                logger.Error($"Unsupported IP address family {address.AddressFamily}");
                throw new NotSupportedException($"Unsupported IP address family {address.AddressFamily}");
            }
            // Storage keeps the ToString form, which later deletes match on; adding an already
            // stored address appends a second equal entry.
            domainStorage.IPAddresses.Add(address.ToString());
            domainStorage.Save();
        }

        /// <summary>
        /// Mirrors AddRoute: deletes the route via the current gateway for the address's family,
        /// then drops one matching string from storage and saves.
        /// </summary>
        internal void DeleteRoute(IPAddress address)
        {
            NetworkInterfaceIndex currentInterface = TunnelProvider.PrimaryNetworkInterface;
            
            if(currentInterface == NetworkInterfaceIndex.Unknown)
                return;

            if (address.IsIpV4())
            {
                RoutingTable.DeleteRoute(IPNetworkPrefix.CreateDirect(address), 
                    AdapterInfo[AddressFamily.InterNetwork].address, 
                    currentInterface);
            }
            else if (address.IsIpV6())
            {
                RoutingTable.DeleteRoute(IPNetworkPrefix.CreateDirect(address),
                    AdapterInfo[AddressFamily.InterNetworkV6].address,
                    currentInterface);
            }
            else
            {
                logger.Error($"Unsupported IP address family {address.AddressFamily}");
                throw new NotSupportedException($"Unsupported IP address family {address.AddressFamily}");
            }
                
            // Collection.Remove drops only the first equal entry, so duplicates from repeated
            // AddRoute calls each need their own delete.
            domainStorage.IPAddresses.Remove(address.ToString());
            domainStorage.Save();
        }

        /// <summary>
        /// Flushes the DNS resolver cache, then deletes the route for each stored address and
        /// removes that entry from storage, saving after each one. There is no check for an unknown
        /// primary interface here, and entries that are neither IPv4 nor IPv6 leave storage without
        /// any route deletion.
        /// </summary>
        internal void CleanAllRoutes()
        {
            UnsafeNativeMethods.DnsFlushResolverCache();
            
            var byPassDomainsStorage = serviceProvider.GetRequiredService<ByPassDomainsStorage>();
            if (byPassDomainsStorage.IPAddresses.Count > 0)
            {
                var currentInterface = TunnelProvider.PrimaryNetworkInterface;
                // Iterates a ToList snapshot because the loop removes entries from the live
                // collection.
                foreach (var ipAddress in byPassDomainsStorage.IPAddresses.ToList())
                {
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        // IPAddress.Parse throws FormatException on malformed text, which ends the
                        // loop and keeps the remaining entries stored.
                        var parsedAddress = IPAddress.Parse(ipAddress);
                        if (parsedAddress.IsIpV4())
                        {
                            RoutingTable.DeleteRoute(IPNetworkPrefix.CreateDirect(parsedAddress), 
                                AdapterInfo[AddressFamily.InterNetwork].address, 
                                currentInterface);
                        }
                        else if (parsedAddress.IsIpV6())
                        {
                            RoutingTable.DeleteRoute(IPNetworkPrefix.CreateDirect(parsedAddress),
                                AdapterInfo[AddressFamily.InterNetworkV6].address,
                                currentInterface);
                        }
                        byPassDomainsStorage.IPAddresses.Remove(ipAddress);
                        byPassDomainsStorage.Save();
                    }
                }
            }
        }


        /// <summary>
        /// Queries RoutingTable for the primary interface's info and default gateway for IPv4, and
        /// for IPv6 too when the OS supports it, storing the table and the interface it belongs to
        /// in the cache fields.
        /// </summary>
        private Dictionary<AddressFamily, (NetworkInterfaceManagementInfo iface, IPAddress address)> GetAdapterInfo()
        {
            NetworkInterfaceIndex currentInterface = TunnelProvider.PrimaryNetworkInterface;
            // Recorded before the queries, so the cache key matches the interface used below.
            adapterInfoInterface = currentInterface;
            
            adapterInfo = new Dictionary<AddressFamily, (NetworkInterfaceManagementInfo, IPAddress)>
            {
                {
                    AddressFamily.InterNetwork, 
                    (
                        RoutingTable.GetInterfaceInfo(currentInterface, AddressFamily.InterNetwork),
                        RoutingTable.GetDefaultGatewayAddress(currentInterface, AddressFamily.InterNetwork)
                    )
                }
            };
            
            if (Socket.OSSupportsIPv6)
            {
                adapterInfo.Add(
                    AddressFamily.InterNetworkV6,
                    (
                        RoutingTable.GetInterfaceInfo(currentInterface, AddressFamily.InterNetworkV6),
                        RoutingTable.GetDefaultGatewayAddress(currentInterface, AddressFamily.InterNetworkV6)
                    )
                );
            }
            
            return adapterInfo;
        }
    }
}
