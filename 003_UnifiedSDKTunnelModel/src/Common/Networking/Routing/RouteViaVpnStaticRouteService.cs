/*
 * Static route service that targets the tunnel provider's tunnel interface and records its routes
 * in the crash storage's route-via section, saving that storage after each change.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Routing;

internal sealed class RouteViaVpnStaticRouteService : GenericStaticRouteService
{
    private readonly IServiceProvider serviceProvider;
    private TunnelProvider? tunnelProvider;

    public RouteViaVpnStaticRouteService(IServiceProvider serviceProvider)
        : base(serviceProvider.GetRequiredService<ILogger<RouteViaVpnStaticRouteService>>(),
              serviceProvider.GetRequiredService<CrashStorage>().RouteViaStorage,
              serviceProvider.GetRequiredService<CrashStorage>().Save)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Resolved from the container on first access, not in the constructor, and kept in the field
    /// afterwards.
    /// </summary>
    private TunnelProvider TunnelProvider => tunnelProvider ?? (tunnelProvider = this.serviceProvider.GetRequiredService<TunnelProvider>());

    protected override NetworkInterfaceIndex GetTargetAdapterIndex()
        => this.TunnelProvider.TunnelNetworkInterface;

}
