/*
 * Exposes one RPC procedure that passes a domain list to SdkProvider.Firewall.RouteViaVpnDomains
 * once the SDK is initialized, with no tunnel-state check and no domain validation.
 */
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Reflection;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.RouteViaVpn;
using UnifiedSDK.Tunnel;
using MethodResponse = UnifiedSDK.Core.RPC.MethodResponse;

namespace UnifiedSDK.Service.Model.RPC.Controllers;

[Obfuscation(Exclude = true, ApplyToMembers = true)]
[Controller]
internal class RouteViaVpnDomainsController : ControllerBase
{
    private readonly ILogger logger;

    public RouteViaVpnDomainsController(ILogger<RouteViaVpnDomainsController> logger) : base(logger) =>
        this.logger = logger;

    [Procedure]
    public MethodResponse UpdateRouteViaVpnDomains(UpdateRouteViaVpnDomainsRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        // The list is forwarded as received, and the debug log joins the same list with commas.
        SdkProvider.Firewall.RouteViaVpnDomains.UpdateDomains(request.Domains);

        logger.LogDebug($"Update route via VPN domains: {string.Join(", ", request.Domains)}");
        return MethodResponse.OK;
    }

    /// <summary>
    /// Each call yields a new RouteViaVpnDomainsResponse.
    /// </summary>
    public override IItem CreateResponseItem() => new RouteViaVpnDomainsResponse();
}
