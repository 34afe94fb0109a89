/*
 * Static route service that targets the tunnel provider's primary network interface and records
 * its routes in the crash storage's bypass section, saving that storage after each change.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Routing;

internal sealed class BypassStaticRouteService : GenericStaticRouteService
{
    private readonly IServiceProvider serviceProvider;
    private TunnelProvider? tunnelProvider;

    public BypassStaticRouteService(IServiceProvider serviceProvider)
       : base(serviceProvider.GetRequiredService<ILogger<BypassStaticRouteService>>(),
             serviceProvider.GetRequiredService<CrashStorage>().BypassStorage,
             serviceProvider.GetRequiredService<CrashStorage>().Save)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// TunnelProvider is taken from the container on first use rather than in the constructor, then
    /// cached in the field.
    /// </summary>
    private TunnelProvider TunnelProvider => tunnelProvider ?? (tunnelProvider = this.serviceProvider.GetRequiredService<TunnelProvider>());

    protected override NetworkInterfaceIndex GetTargetAdapterIndex()
        => this.TunnelProvider.PrimaryNetworkInterface;
}
