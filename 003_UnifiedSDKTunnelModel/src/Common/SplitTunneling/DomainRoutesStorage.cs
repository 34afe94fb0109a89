/*
 * Serializable record of the routes added per VPN adapter. CleanAllRoutes flushes the DNS cache,
 * then deletes each stored route from the routing table and drops it from the record.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common.Networking.Routing;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Common.SplitTunneling
{
    [Serializable]
    public sealed class DomainRoutesStorage
    {
        [XmlElement(ElementName = "Adapter")]
        public Collection<StoredDomainRouteAdapter> Adapters { get; private set; } = [];

        internal void CleanAllRoutes(ILogger logger)
        {
            try
            {
                UnsafeNativeMethods.DnsFlushResolverCache();

                // Enumerates into an array first, because RemoveRoute changes the stored
                // collections during the loop.
                foreach ((int vpnAdapterIndex, IPAddress address) in StoredRoutesAccessor.EnumerateRoutes(this).ToArray())
                {
                    Dictionary<AddressFamily, (NetworkInterfaceManagementInfo serverAdapter, IPAddress serverGateway)> serverInfo = StoredRoutesAccessor.GetAdapterInfo((NetworkInterfaceIndex)vpnAdapterIndex);

                    // The gateway for the address family is looked up for each route. If the
                    // adapter info has no entry for that family, the lookup throws and the catch
                    // below ends the whole cleanup.
                    if (address.IsIpV4())
                    {
                        RoutingTable.DeleteRoute(IPNetworkPrefix.CreateDirect(address), serverInfo[AddressFamily.InterNetwork].serverGateway, (NetworkInterfaceIndex)vpnAdapterIndex);
                    }
                    else if (address.IsIpV6())
                    {
                        RoutingTable.DeleteRoute(IPNetworkPrefix.CreateDirect(address), serverInfo[AddressFamily.InterNetworkV6].serverGateway, (NetworkInterfaceIndex)vpnAdapterIndex);
                    }

                    // Runs for every address, so an address that is neither IPv4 nor IPv6 is
                    // dropped from storage without any routing call.
                    StoredRoutesAccessor.RemoveRoute(this, (NetworkInterfaceIndex)vpnAdapterIndex, address);
                }
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "[CleanAllRoutes] Cannot clean routes.");
            }
        }
    }
}
