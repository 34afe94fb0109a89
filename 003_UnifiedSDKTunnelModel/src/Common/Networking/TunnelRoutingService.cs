using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel;
using NLog.Extensions.Logging;
using Microsoft.Extensions.Logging;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    /// <summary>
    /// Handles adding/removing routes on the supplied interface index.
    /// </summary>
    sealed class TunnelRoutingService
    {
        private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Together the two /1 prefixes cover the whole IPv4 space. Each is more specific than the
        /// /0 default route, so by longest-prefix match they take precedence over any default
        /// route.
        /// </summary>
        public static readonly IPNetworkPrefix FirstHalfAddresses = IPNetworkPrefix.Create( IPAddress.Parse( "0.0.0.0" ), 1 );

        public static readonly IPNetworkPrefix SecondHalfAddresses = IPNetworkPrefix.Create( IPAddress.Parse( "128.0.0.0" ), 1 );

        public static readonly IPNetworkPrefix DefaultRouteAddress = IPNetworkPrefix.Create( IPAddress.Parse( "0.0.0.0" ), IPAddress.Parse( "0.0.0.0" ) );

        private readonly ILogger<TunnelRoutingService> logger;

        private TunnelProvider tunnelProvider;
        /// <summary>
        /// Resolved on first access and cached, rather than in the constructor.
        /// </summary>
        private TunnelProvider TunnelProvider => this.tunnelProvider ?? (this.tunnelProvider = this.serviceProvider.GetRequiredService<TunnelProvider>());

        public TunnelRoutingService(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            logger = serviceProvider.GetRequiredService<ILogger<TunnelRoutingService>>();
        }

        /// <summary>
        /// Adds or removes routes on the VPN adapter.
        /// </summary>
        public void PrepareTunnelRouting(bool isRouteViaVpn)
        {

            if ( isRouteViaVpn )
            {
                DeleteVpnRoutes(this.TunnelProvider.TunnelNetworkInterface);
            }
            else
            {
                AddVpnRoutes(this.TunnelProvider.TunnelNetworkInterface);
            }

            // Remove default route from VPN interface.
            // NOTE:Each interface has its own 'ignore default routes' setting.
            DeleteDefaultRoutes(this.TunnelProvider.TunnelNetworkInterface);

            if (isRouteViaVpn)
            {
                // Add default route for VPN interface with max metric.
                AddDefaultRouteForRouteVia(this.TunnelProvider.TunnelNetworkInterface);
            }

            // Runs in both modes and for both families. A NetworkInformationException for IPv4 is
            // logged and does not stop the IPv6 call.
            EnsureIgnoringDefaultRoutesDisabled(this.TunnelProvider.PrimaryNetworkInterface, AddressFamily.InterNetwork);
            EnsureIgnoringDefaultRoutesDisabled(this.TunnelProvider.PrimaryNetworkInterface, AddressFamily.InterNetworkV6);
        }

        private void AddDefaultRouteForRouteVia(NetworkInterfaceIndex vpnInterfaceIndex)
        {
            logger.LogDebug("Trying to add default route for VPN connection with Route via VPN enabled.");
            try
            {                
                // int.MaxValue is the largest metric AddRoute can be given.
                RoutingTable.AddRoute(DefaultRouteAddress, IPAddress.Any, vpnInterfaceIndex, int.MaxValue);
                logger.LogDebug("Added default route for VPN connection with Route via VPN enabled.");
            }
            catch (NetworkInformationException e)
            {
                logger.LogWarning(e, "Can not add default route for VPN connection with Route via VPN enabled.");
            }
        }

        private void AddVpnRoutes(NetworkInterfaceIndex vpnInterfaceIndex)
        {
            logger.LogDebug("Trying to add routes for VPN connection.");

            try
            {
                // Uses the adapter's IPv4 interface metric as the route metric. If reading it
                // fails, neither route is added.
                var interfaceMetric =
                    RoutingTable.GetInterfaceInfo(vpnInterfaceIndex, AddressFamily.InterNetwork).Metric;

                // If the second AddRoute throws, the first route stays in place, because the catch
                // only logs.
                RoutingTable.AddRoute(FirstHalfAddresses, IPAddress.Any, vpnInterfaceIndex, interfaceMetric);
                RoutingTable.AddRoute(SecondHalfAddresses, IPAddress.Any, vpnInterfaceIndex, interfaceMetric);

                logger.LogDebug("Added routes for VPN connection.");
            }
            catch (NetworkInformationException e)
            {
                logger.LogWarning(e, "Can not add routes for VPN connection.");
            }
        }

        private void DeleteVpnRoutes(NetworkInterfaceIndex vpnInterfaceIndex)
        {
            logger.LogDebug("Trying to delete routes for VPN connection with Route via VPN enabled.");

            try
            {
                // A failure on the first delete skips the second, leaving that route in place.
                RoutingTable.DeleteRoute(FirstHalfAddresses, IPAddress.Any, vpnInterfaceIndex);
                RoutingTable.DeleteRoute(SecondHalfAddresses, IPAddress.Any, vpnInterfaceIndex);

                logger.LogDebug("Deleted routes for VPN connection with Route via VPN enabled.");
            }
            catch (NetworkInformationException e)
            {
                logger.LogWarning(e, "Can not delete routes for VPN connection with Route via VPN enabled.");
            }
        }

        private void DeleteDefaultRoutes(NetworkInterfaceIndex vpnInterfaceIndex)
        {
            logger.LogDebug("Trying to delete default route for VPN connection.");

            try
            {
                RoutingTable.DeleteRoute(DefaultRouteAddress, IPAddress.Any, vpnInterfaceIndex);
                logger.LogDebug("Deleted default route for VPN connection.");
            }
            catch (NetworkInformationException e)
            {
                logger.LogWarning(e, "Can not delete default route for VPN connection.");
            }
        }

        private void EnsureIgnoringDefaultRoutesDisabled(NetworkInterfaceIndex bypassInterfaceIndex, AddressFamily addressFamily)
        {
            logger.LogDebug( "Trying to ensure ignoring default routes is disabled for Primary adapter.");
            try
            {
                // The setting is written only when it is currently on, so an adapter that already
                // accepts default routes is left untouched.
                var info = RoutingTable.GetInterfaceInfo(bypassInterfaceIndex, addressFamily);
                logger.LogDebug($"IgnoreDefaultRoutes is '{info.IgnoreDefaultRoutes}' for {addressFamily}.");
                if (info.IgnoreDefaultRoutes)
                {
                    RoutingTable.DisableIgnoringDefaultRoutes(bypassInterfaceIndex, addressFamily);
                    logger.LogDebug("Disabled ignoring default routes for " + addressFamily.ToString());
                }
            }
            catch (NetworkInformationException e)
            {
                logger.LogError(e, $"Failed to ensure default routes for {addressFamily}.");
            }
            catch (Exception e)
            {
                // Exceptions other than NetworkInformationException are logged and rethrown, so
                // unlike the network errors above they abort PrepareTunnelRouting.
                logger.LogError(e, $"Failed to ensure default routes for {addressFamily}.");
                throw;
            }
        }
    }
}
