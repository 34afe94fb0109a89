/*
 * Exposes one RPC procedure that validates process paths with Helpers.ValidateProcessPaths and
 * then passes them to SdkProvider.Firewall.RouteViaVpnProcesses. It returns NotInitialized if the
 * SDK is not ready.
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
internal class RouteViaVpnProcessesController : ControllerBase
{
    private readonly ILogger logger;

    public RouteViaVpnProcessesController(ILogger<RouteViaVpnProcessesController> logger) : base(logger) =>
        this.logger = logger;

    [Procedure]
    public MethodResponse UpdateRouteViaVpnProcesses(UpdateRouteViaVpnProcessesRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        // Validation comes before the update, as on the firewall bypass-process path, and no
        // tunnel-state check applies.
        Helpers.ValidateProcessPaths(request.Processes);
        SdkProvider.Firewall.RouteViaVpnProcesses.UpdateProcesses(request.Processes);

        logger.LogDebug($"Update route via VPN processes: {string.Join(", ", request.Processes)}");
        return MethodResponse.OK;
    }

    /// <summary>
    /// Each call yields a new RouteViaVpnProcessesResponse.
    /// </summary>
    public override IItem CreateResponseItem() => new RouteViaVpnProcessesResponse();
}
