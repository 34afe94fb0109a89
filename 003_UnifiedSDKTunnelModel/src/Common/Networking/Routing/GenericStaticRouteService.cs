/*
 * Adds and deletes routes for single IP addresses on the interface a subclass names, using that
 * interface's default gateway and metric for the address's family. Each completed change is
 * mirrored in a DomainRoutesStorage through StoredRoutesAccessor, and then the save action runs so
 * the record follows the routing table. GetTargetAdapterIndex is called on every operation, so the
 * target interface may change between calls.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common.SplitTunneling;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Routing;

internal abstract class GenericStaticRouteService
{
    private readonly ILogger logger;
    private readonly DomainRoutesStorage domainStorage;
    private readonly Action saveAction;

    /// <summary>
    /// Interface metric and default gateway per address family, read on first use and read again
    /// whenever the target interface index changes.
    /// </summary>
    private Dictionary<AddressFamily, (NetworkInterfaceManagementInfo, IPAddress)>? adapterInfo;

    /// <summary>
    /// Interface index that adapterInfo was read for; a different current index forces a fresh
    /// read.
    /// </summary>
    private NetworkInterfaceIndex? adapterInfoIndex;

    protected GenericStaticRouteService(
        ILogger logger,
        DomainRoutesStorage domainStorage,
        Action saveAction)
    {
        this.logger = logger;
        this.domainStorage = domainStorage;
        this.saveAction = saveAction;
    }

    /// <summary>
    /// The cache is refreshed only when the target interface index changes, so a later change of
    /// gateway or metric on the same interface is not picked up here.
    /// </summary>
    private Dictionary<AddressFamily, (NetworkInterfaceManagementInfo, IPAddress)>
        AdapterInfo
    {
        get
        {
            var index = this.GetTargetAdapterIndex();
            if (this.adapterInfo == null || !Equals(index, this.adapterInfoIndex))
            {
                this.adapterInfo = StoredRoutesAccessor.GetAdapterInfo(index);
                this.adapterInfoIndex = index;
            }
            return this.adapterInfo;
        }
    }

    /// <summary>
    /// Returning NetworkInterfaceIndex.Unknown makes AddRoute and DeleteRoute return without doing
    /// anything.
    /// </summary>
    protected abstract NetworkInterfaceIndex GetTargetAdapterIndex();

    internal void AddRoute(IPAddress address)
    {
        var adapterIndex = this.GetTargetAdapterIndex();

        if (adapterIndex == NetworkInterfaceIndex.Unknown)
            return;

        // IPv6 needs an InterNetworkV6 entry, which StoredRoutesAccessor.GetAdapterInfo adds only
        // when the OS supports IPv6; without it, the lookup throws KeyNotFoundException before any
        // route is added.
        if (address.IsIpV4())
        {
            RoutingTable.AddRoute(
                 IPNetworkPrefix.CreateDirect(address),
                 this.AdapterInfo[AddressFamily.InterNetwork].Item2,
                 adapterIndex,
                 this.AdapterInfo[AddressFamily.InterNetwork].Item1.Metric);
        }
        else if (address.IsIpV6())
        {
            RoutingTable.AddRoute(
                 IPNetworkPrefix.CreateDirect(address),
                 this.AdapterInfo[AddressFamily.InterNetworkV6].Item2,
                 adapterIndex,
                 this.AdapterInfo[AddressFamily.InterNetworkV6].Item1.Metric);
        }
        else
        {
            // Addresses of any other family are logged and rejected before the routing table or
            // the storage is touched.
            this.logger.LogError($"Unsupported IP address family {address.AddressFamily}");
            throw new NotSupportedException($"Unsupported IP address family {address.AddressFamily}");
        }
        // Reached only after the routing-table call returned, so a failed route change leaves the
        // stored record and the saved state unchanged.
        StoredRoutesAccessor.AddRoute(this.domainStorage, adapterIndex, address);
        this.saveAction.Invoke();
    }

    internal void DeleteRoute(IPAddress address)
    {
        var adapterIndex = GetTargetAdapterIndex();

        if (adapterIndex == NetworkInterfaceIndex.Unknown)
            return;

        if (address.IsIpV4())
        {
            // Deletion passes the same gateway and interface as AddRoute, but no metric.
            RoutingTable.DeleteRoute(
                 IPNetworkPrefix.CreateDirect(address),
                 this.AdapterInfo[AddressFamily.InterNetwork].Item2,
                 adapterIndex);
        }
        else if (address.IsIpV6())
        {
            RoutingTable.DeleteRoute(
                 IPNetworkPrefix.CreateDirect(address),
                 this.AdapterInfo[AddressFamily.InterNetworkV6].Item2,
                 adapterIndex);
        }
        else
        {
            this.logger.LogError($"Unsupported IP address family {address.AddressFamily}");
            throw new NotSupportedException($"Unsupported IP address family {address.AddressFamily}");
        }
        // Runs even if the address was never recorded; RemoveRoute then changes nothing, but the
        // save still happens.
        StoredRoutesAccessor.RemoveRoute(this.domainStorage, adapterIndex, address);
        this.saveAction.Invoke();
    }
}
