/*
 * Adds and deletes routes for single IP addresses through the gateway of the primary network
 * interface, and records each routed address in ByPassDomainsStorage so its route can be deleted
 * later. The storage and the logger are resolved at construction, and TunnelService is resolved on
 * first use. For each address family, the gateway and adapter metric are looked up once, on first
 * need, and reused afterwards. FlushDns clears the system DNS cache and then deletes the route for
 * every stored address, removing each entry as it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using UnifiedSDK.Core.Logging;
using UnifiedSDK.Tunnel.Helpers;
using UnifiedSDK.Tunnel.Logging;
using UnifiedSDK.Tunnel.Model.Common.BypassDomain;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Resources;
using UnifiedSDK.Tunnel.Services;

namespace UnifiedSDK.Tunnel.Routing
{
    internal sealed class BypassRouteManager
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ByPassDomainsStorage _bypassDomainsStorage;
        private readonly ILogWriter _logger;
        private TunnelService _tunnelProvider;
        /// <summary>
        /// The IPv6 entry exists only when Socket.OSSupportsIPv6 is true. Indexing it otherwise
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<AddressFamily, (NetworkAdapterInfo, IPAddress)> _adapterInfo;

        public BypassRouteManager(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _bypassDomainsStorage = serviceProvider.GetRequiredService<ByPassDomainsStorage>();
            _logger = serviceProvider.GetRequiredService<LogProvider>().GetLogger(StringTable.Get(19304));
        }

        private TunnelService TunnelProvider => _tunnelProvider ?? (_tunnelProvider = _serviceProvider.GetRequiredService<TunnelService>());

        /// <summary>
        /// The first access queries whatever interface is primary at that moment. Nothing resets
        /// the field, so later calls keep that interface's gateway and metric even if the primary
        /// interface changes.
        /// </summary>
        private Dictionary<AddressFamily, (NetworkAdapterInfo, IPAddress)> AdapterInfo => _adapterInfo ?? (_adapterInfo = InitializeAdapterInfo());

        internal void AddIpAddress(IPAddress address)
        {
            NetworkInterfaceKind primaryNetworkInterface = TunnelProvider.PrimaryNetworkInterface;
            // With no primary interface, the call does nothing, and the address is not recorded in
            // storage.
            if (primaryNetworkInterface == NetworkInterfaceKind.None)
            {
                return;
            }

            if (IpAddressHelper.IsIPv4(address))
            {
                RouteTable.AddRoute(IpAddressConverter.ToNative(address), AdapterInfo[AddressFamily.InterNetwork].Item2, primaryNetworkInterface, AdapterInfo[AddressFamily.InterNetwork].Item1.Metric);
            }
            else if (IpAddressHelper.IsIPv6(address))
            {
                RouteTable.AddRoute(IpAddressConverter.ToNative(address), AdapterInfo[AddressFamily.InterNetworkV6].Item2, primaryNetworkInterface, AdapterInfo[AddressFamily.InterNetworkV6].Item1.Metric);
            }
            else
            {
                _logger.Error(StringTable.Get(19344));
                throw new NotSupportedException(string.Format(StringTable.Get(19454), address.AddressFamily));
            }

            // The address is recorded as its string form and saved at once, so FlushDns can find
            // it later. Adding the same address twice stores two entries.
            _bypassDomainsStorage.IPAddresses.Add(address.ToString());
            _bypassDomainsStorage.SaveToFile();
        }

        internal void RemoveIpAddress(IPAddress address)
        {
            NetworkInterfaceKind primaryNetworkInterface = TunnelProvider.PrimaryNetworkInterface;
            if (primaryNetworkInterface == NetworkInterfaceKind.None)
            {
                return;
            }

            if (IpAddressHelper.IsIPv4(address))
            {
                RouteTable.DeleteRoute(IpAddressConverter.ToNative(address), AdapterInfo[AddressFamily.InterNetwork].Item2, primaryNetworkInterface);
            }
            else if (IpAddressHelper.IsIPv6(address))
            {
                RouteTable.DeleteRoute(IpAddressConverter.ToNative(address), AdapterInfo[AddressFamily.InterNetworkV6].Item2, primaryNetworkInterface);
            }
            else
            {
                _logger.Error(string.Format(StringTable.Get(19454), address.AddressFamily));
                throw new NotSupportedException(string.Format(StringTable.Get(19454), address.AddressFamily));
            }

            // Collection.Remove drops only the first matching string, so one of two duplicate
            // entries would remain.
            _bypassDomainsStorage.IPAddresses.Remove(address.ToString());
            _bypassDomainsStorage.SaveToFile();
        }

        internal void FlushDns()
        {
            // This runs before any check, so the cache is cleared even when storage is empty.
            UnsafeNativeMethods.DnsFlushResolverCache();

            var bypassDomainsStorage = _serviceProvider.GetRequiredService<ByPassDomainsStorage>();
            if (bypassDomainsStorage.IPAddresses.Count > 0)
            {
                // Unlike AddIpAddress and RemoveIpAddress, this does not return when the interface
                // is None. The value is passed straight to DeleteRoute.
                var primaryNetworkInterface = TunnelProvider.PrimaryNetworkInterface;

                // The loop iterates a ToList copy because entries are removed inside it, and
                // changing the collection during a direct foreach would throw.
                foreach (var item in bypassDomainsStorage.IPAddresses.ToList())
                {
                    // Empty strings are skipped and stay in storage.
                    if (!string.IsNullOrEmpty(item))
                    {
                        // IPAddress.Parse throws FormatException on a malformed entry, which ends
                        // the loop and leaves later entries in place.
                        var ipAddress = IPAddress.Parse(item);
                        if (IpAddressHelper.IsIPv4(ipAddress))
                        {
                            RouteTable.DeleteRoute(IpAddressConverter.ToNative(ipAddress), AdapterInfo[AddressFamily.InterNetwork].Item2, primaryNetworkInterface);
                        }
                        else if (IpAddressHelper.IsIPv6(ipAddress))
                        {
                            RouteTable.DeleteRoute(IpAddressConverter.ToNative(ipAddress), AdapterInfo[AddressFamily.InterNetworkV6].Item2, primaryNetworkInterface);
                        }

                        // The entry is removed even when its family matched neither branch, and
                        // the file is saved once per address. For example, three stored addresses
                        // cause three writes.
                        bypassDomainsStorage.IPAddresses.Remove(item);
                        bypassDomainsStorage.SaveToFile();
                    }
                }
            }
        }

        /// <summary>
        /// Queries the adapter and gateway of the current primary interface: for IPv4 every time,
        /// and for IPv6 only when the OS supports it.
        /// </summary>
        private Dictionary<AddressFamily, (NetworkAdapterInfo, IPAddress)> InitializeAdapterInfo()
        {
            var primaryNetworkInterface = TunnelProvider.PrimaryNetworkInterface;
            var collection = new Dictionary<AddressFamily, (NetworkAdapterInfo, IPAddress)>
            {
                { AddressFamily.InterNetwork, (RouteTable.GetAdapterInfo(primaryNetworkInterface, AddressFamily.InterNetwork), RouteTable.GetGatewayAddress(primaryNetworkInterface, AddressFamily.InterNetwork)) }
            };
            if (Socket.OSSupportsIPv6)
            {
                collection.Add(AddressFamily.InterNetworkV6, (RouteTable.GetAdapterInfo(primaryNetworkInterface, AddressFamily.InterNetworkV6), RouteTable.GetGatewayAddress(primaryNetworkInterface, AddressFamily.InterNetworkV6)));
            }

            // The field is assigned here as well as in the AdapterInfo getter, and both
            // assignments store the same object.
            _adapterInfo = collection;
            return _adapterInfo;
        }
    }
}
