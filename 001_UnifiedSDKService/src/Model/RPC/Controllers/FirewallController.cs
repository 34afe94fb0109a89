/*
 * Exposes firewall controls as RPC procedures. Every procedure first checks
 * SdkProvider.IsInitialized and returns NotInitialized, or a response wrapping it, before it
 * touches SdkProvider.Firewall. Otherwise it forwards to one firewall module and writes a debug
 * log line. Several procedures read SdkProvider.Notifications.TunnelState to choose between acting
 * on a module now and only setting its IsRequired flag, or to refuse with NotSupportedException.
 * Process paths go through Helpers.ValidateProcessPaths before they reach a module.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;
using MethodResponse = UnifiedSDK.Core.RPC.MethodResponse;

namespace UnifiedSDK.Service.Model.RPC.Controllers;

[Obfuscation(Exclude = true, ApplyToMembers = true)]
[Controller]
internal class FirewallController : ControllerBase, IDisposable
{
    private readonly ILogger logger;
    /// <summary>
    /// Set by Dispose(bool) on the first call, so later calls skip the block.
    /// </summary>
    private bool disposedValue;

    public FirewallController(ILogger<FirewallController> logger) : base(logger) =>
        this.logger = logger;

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method.
        Dispose(disposing: true);
        // This is the standard dispose-pattern step. The class declares no finalizer, so it only
        // has an effect for a derived type that declares one.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Turns the whole firewall on with no tunnel-state check, unlike the module-specific calls
    /// further down.
    /// </summary>
    [Procedure]
    public MethodResponse Enable()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        SdkProvider.Firewall.Enable();

        logger.LogDebug("Enable firewall.");
        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse Disable()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        SdkProvider.Firewall.Disable();

        logger.LogDebug("Disable firewall.");
        return MethodResponse.OK;
    }

    /// <summary>
    /// Validates every path first, then hands the full request list to
    /// AutoBypassProcesses.UpdateProcesses.
    /// </summary>
    [Procedure]
    public MethodResponse UpdateBypassProcesses(UpdateBypassProcessesRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        Helpers.ValidateProcessPaths(request.Processes);
        SdkProvider.Firewall.AutoBypassProcesses.UpdateProcesses(request.Processes);

        logger.LogDebug($"Update bypass processes: {string.Join(", ", request.Processes)}");
        return MethodResponse.OK;
    }

    /// <summary>
    /// Domains go straight to AutoBypassDomains.UpdateDomains, with no validation step like the one
    /// the process variant has.
    /// </summary>
    [Procedure]
    public MethodResponse UpdateBypassDomains(UpdateBypassDomainsRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        SdkProvider.Firewall.AutoBypassDomains.UpdateDomains(request.Domains);

        logger.LogDebug($"Update bypass domains: {string.Join(", ", request.Domains)}");
        return MethodResponse.OK;
    }

    [Procedure]
    public PermitProcessResponse PermitProcess(ProcessRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return new PermitProcessResponse(MethodResponse.NotInitialized);

        // The single path is wrapped in a one-item list because ValidateProcessPaths takes a
        // collection, so the same check the bulk update uses applies here.
        List<string> processes = [request.ProcessPath];
        Helpers.ValidateProcessPaths(processes);
        SdkProvider.Firewall.Killswitch.PermitProcess(request.ProcessPath);

        logger.LogDebug($"Permit process: {request.ProcessPath}");
        return new PermitProcessResponse(MethodResponse.OK);
    }

    [Procedure]
    public MethodResponse RemoveProcessPermit(ProcessRequest request)
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        List<string> processes = [request.ProcessPath];
        Helpers.ValidateProcessPaths(processes);
        SdkProvider.Firewall.Killswitch.RemoveProcessPermit(request.ProcessPath);

        logger.LogDebug($"Remove process permit: {request.ProcessPath}");
        return MethodResponse.OK;
    }

    /// <summary>
    /// Throws NotSupportedException while the killswitch is enabled, or while the tunnel is
    /// connecting or connected. The DNS monitor starts only after both checks pass.
    /// </summary>
    [Procedure]
    public MethodResponse EnableDnsMonitor()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        if (SdkProvider.Firewall.Killswitch.IsEnabled)
            throw new NotSupportedException("Killswitch should be disabled.");

        OperationalState tunnelState = SdkProvider.Notifications.TunnelState;
        if (tunnelState is OperationalState.TunnelConnecting or OperationalState.TunnelConnected)
            throw new NotSupportedException("The VPN should be disconnected.");

        SdkProvider.Firewall.DnsMonitor.Enable();

        logger.LogDebug("Enable DNS monitor.");
        return MethodResponse.OK;
    }

    /// <summary>
    /// Disabling has no state preconditions, so the monitor can be stopped whatever state the
    /// killswitch or tunnel is in.
    /// </summary>
    [Procedure]
    public MethodResponse DisableDnsMonitor()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        SdkProvider.Firewall.DnsMonitor.Disable();

        logger.LogDebug("Disable DNS monitor.");
        return MethodResponse.OK;
    }

    [Procedure]
    public GetKillSwitchStateResponse GetKillSwitchState()
    {
        if (!SdkProvider.IsInitialized)
            return new GetKillSwitchStateResponse(MethodResponse.NotInitialized);

        // Reports Killswitch.IsEnabled, not the IsRequired flag that EnableKillSwitch sets when
        // the tunnel is not connected.
        bool state = SdkProvider.Firewall.Killswitch.IsEnabled;

        logger.LogDebug($"Get KillSwitch state: {state}");
        return new GetKillSwitchStateResponse
        {
            IsEnabled = state
        };
    }

    [Procedure]
    public MethodResponse EnableKillSwitch()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        // Only a fully connected tunnel turns the killswitch on at once. In every other state,
        // including TunnelConnecting, the call just sets IsRequired to true and still returns OK.
        if (SdkProvider.Notifications.TunnelState == OperationalState.TunnelConnected)
        {
            SdkProvider.Firewall.Killswitch.Enable();
            logger.LogDebug("Enable KillSwitch: enabled.");
        }
        else
        {
            SdkProvider.Firewall.Killswitch.IsRequired = true;
            logger.LogDebug("Enable KillSwitch: marked as required.");
        }

        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse DisableKillSwitch()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        OperationalState tunnelState = SdkProvider.Notifications.TunnelState;
        // When the tunnel is down or in Error, this calls DisableDefenceModules on the firewall as
        // a whole rather than Killswitch.Disable. Any other state, including connecting, disables
        // only the killswitch module.
        if (tunnelState is OperationalState.TunnelDisconnected or OperationalState.Error)
        {
            SdkProvider.Firewall.DisableDefenceModules();
            logger.LogDebug("Disable KillSwitch: disabled defense modules.");
        }
        else
        {
            SdkProvider.Firewall.Killswitch.Disable();
            logger.LogDebug("Disable KillSwitch: disabled.");
        }

        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse EnablePreventIpLeak()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        // Uses the same split as EnableKillSwitch: enable PreventIPLeak now when connected,
        // otherwise only set its IsRequired flag.
        if (SdkProvider.Notifications.TunnelState == OperationalState.TunnelConnected)
        {
            SdkProvider.Firewall.PreventIPLeak.Enable();
            logger.LogDebug("Enable PreventIpLeak: enabled.");
        }
        else
        {
            SdkProvider.Firewall.PreventIPLeak.IsRequired = true;
            logger.LogDebug("Enable PreventIpLeak: marked as required.");
        }

        return MethodResponse.OK;
    }

    [Procedure]
    public MethodResponse DisablePreventIpLeak()
    {
        if (!SdkProvider.IsInitialized)
            return MethodResponse.NotInitialized;

        OperationalState tunnelState = SdkProvider.Notifications.TunnelState;
        // A tunnel that is down or in Error clears PreventIPLeak.IsRequired, and other states call
        // Disable on the module. Unlike DisableKillSwitch, the first branch touches only this
        // module.
        if (tunnelState is OperationalState.TunnelDisconnected or OperationalState.Error)
        {
            SdkProvider.Firewall.PreventIPLeak.IsRequired = false;
            logger.LogDebug("Disable PreventIpLeak: marked as not required.");
        }
        else
        {
            SdkProvider.Firewall.PreventIPLeak.Disable();
            logger.LogDebug("Disable PreventIpLeak: disabled.");
        }

        return MethodResponse.OK;
    }

    public override IItem CreateResponseItem() => new FirewallResponse();

    protected virtual void Dispose(bool disposing)
    {
        // The guard makes repeated Dispose calls harmless. Nothing is released; only the flag is
        // set.
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }
}
