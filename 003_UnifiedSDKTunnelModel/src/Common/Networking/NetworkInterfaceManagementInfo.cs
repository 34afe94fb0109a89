/*
 * Snapshot of one native MIB_IPINTERFACE_ROW, holding the interface index, its metric and whether
 * it ignores default routes, converted to managed types.
 */
using System;
using System.Net.NetworkInformation;
using static UnifiedSDK.Tunnel.Model.Interop.UnsafeNativeMethods;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    internal sealed class NetworkInterfaceManagementInfo
    {
        internal NetworkInterfaceManagementInfo(MIB_IPINTERFACE_ROW row)
        {
            Index = new NetworkInterfaceIndex((Int32)row.InterfaceIndex);
            Metric = (Int32)row.Metric;
            // Any nonzero native flag value reads as true.
            IgnoreDefaultRoutes = row.DisableDefaultRoutes != 0;
        }

        internal NetworkInterfaceIndex Index { get; }

        internal Int32 Metric { get; }

        internal Boolean IgnoreDefaultRoutes { get; }
    }
}
