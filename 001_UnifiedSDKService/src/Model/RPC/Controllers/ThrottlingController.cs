/*
 * Drives traffic throttling over RPC through SdkProvider.Firewall.Throttling. Each procedure first
 * returns NotInitialized if the SDK is not ready. All but RemoveAllSpeedLimits then throw
 * NotSupportedException unless the tunnel is TunnelConnected. Speed limits are registered by
 * numeric ID, and processes are bound to an ID with AddProcess. DefaultSpeedLimit uses ID -1 and
 * binds it to "*", while SetSpeedLimit rejects negative IDs, so caller-chosen IDs never take -1.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Reflection;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;
using MethodResponse = UnifiedSDK.Core.RPC.MethodResponse;

namespace UnifiedSDK.Service.Model.RPC.Controllers;

[Obfuscation(Exclude = true, ApplyToMembers = true)]
[Controller]
internal class ThrottlingController : ControllerBase
{
    private readonly ILogger logger;

    public ThrottlingController(ILogger<ThrottlingController> logger) : base(logger) =>
        this.logger = logger;

    [Procedure]
    public MethodResponse Enable()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        // Throttling can only be toggled while the tunnel is fully connected, so TunnelConnecting
        // also fails here.
        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        SdkProvider.Firewall.Throttling.Enable();

        logger.LogDebug("Enable throttling.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse Disable()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        SdkProvider.Firewall.Throttling.Disable();

        logger.LogDebug("Disable throttling.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse DefaultSpeedLimit(DefaultSpeedLimitRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        // For example, DownloadSpeed 500000 and UploadSpeed 100000 build SpeedLimit(-1, 500000,
        // 100000). The ID is then read back as ClientId for the binding below. Speeds are logged
        // as bytes per second.
        SpeedLimit speedLimit = new(-1, request.DownloadSpeed, request.UploadSpeed);
        SdkProvider.Firewall.Throttling.RegisterSpeedLimit(speedLimit);
        // Binds the limit to the "*" process entry rather than to a specific path, so this one
        // call both registers and attaches the default limit.
        SdkProvider.Firewall.Throttling.AddProcess("*", speedLimit.ClientId);

        logger.LogDebug($"Set speed limit with ID=-1, in = {request.DownloadSpeed} B/s, out = {request.UploadSpeed} B/s.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse SetSpeedLimit(SetSpeedLimitRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        // For example, ID 3 is registered, while ID -1 throws, which keeps the value
        // DefaultSpeedLimit uses out of reach. Registering binds no process; AddProcesses does
        // that.
        if (request.SpeedLimitId < 0)
            throw new NotSupportedException("SpeedLimitId cannot be negative.");

        SdkProvider.Firewall.Throttling.RegisterSpeedLimit(new SpeedLimit(request.SpeedLimitId, request.DownloadSpeed, request.UploadSpeed));

        logger.LogDebug($"Set speed limit with ID={request.SpeedLimitId}, in = {request.DownloadSpeed} B/s, out = {request.UploadSpeed} B/s.");
        return MethodResponse.OK;
    }

    /// <summary>
    /// Runs Throttling.DeleteAll without the tunnel-connected check the other procedures apply, so
    /// it is not refused when the tunnel is down.
    /// </summary>
    [Procedure]
    public MethodResponse RemoveAllSpeedLimits()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        SdkProvider.Firewall.Throttling.DeleteAll();

        logger.LogDebug($"Remove all speed limits.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse RemoveSpeedLimit(RemoveSpeedLimitRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        // Deletes the limit itself through DeleteSpeedLimit, as opposed to the ClearSpeedLimit
        // call below.
        SdkProvider.Firewall.Throttling.DeleteSpeedLimit(request.SpeedLimitId);

        logger.LogDebug($"Remove speed limit with ID={request.SpeedLimitId}.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse RemoveAllProcesses()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        // Calls the same Throttling.DeleteAll as RemoveAllSpeedLimits. The only difference is the
        // connected-tunnel requirement.
        SdkProvider.Firewall.Throttling.DeleteAll();

        logger.LogDebug("Remove all limits.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse ClearSpeedLimit(ClearSpeedLimitRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        // Passes the ID to Throttling.ClearSpeedLimit. Its log message describes this as removing
        // the processes bound to that limit.
        SdkProvider.Firewall.Throttling.ClearSpeedLimit(request.SpeedLimitId);

        logger.LogDebug($"Remove all processes for limit with ID = {request.SpeedLimitId}.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse RemoveProcesses(RemoveProcessRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        // Removes a single process entry, and the path is not run through
        // Helpers.ValidateProcessPaths here.
        SdkProvider.Firewall.Throttling.RemoveProcess(request.Process);

        logger.LogDebug($"Removed limitation for process {request.Process}.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse AddProcesses(AddProcessesRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Notifications.TunnelState != OperationalState.TunnelConnected)
            throw new NotSupportedException("Tunnel is not connected.");

        // Each process is bound to the same LimitId in order, with one debug line per process.
        // Paths are not validated, and if an AddProcess call throws, the processes already added
        // stay bound.
        foreach (string process in request.Processes)
        {
            SdkProvider.Firewall.Throttling.AddProcess(process, request.LimitId);

            logger.LogDebug($"Set speed limit {request.LimitId} for process {process}.");
        }

        return MethodResponse.OK;
    }

    public override IItem CreateResponseItem() => new ThrottlingResponse();
}
