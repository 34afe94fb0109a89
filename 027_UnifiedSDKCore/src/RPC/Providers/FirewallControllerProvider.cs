using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.RPC.Bypass;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.RouteViaVpn;
using UnifiedSDK.Core.RPC.Throttling;

namespace UnifiedSDK.Core.RPC.Providers;

/// <summary>
/// This class must not contain direct network methods.
/// All network methods are provided by the client service.
/// </summary>
internal class FirewallControllerProvider {

    private readonly ControllerProvider _provider;
    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    /// <summary>
    /// Both dependencies are stored as given; the logger may be null, and every log call uses ?. so
    /// logging is simply skipped in that case.
    /// </summary>
    internal FirewallControllerProvider(ControllerProvider provider, Microsoft.Extensions.Logging.ILogger logger) {
        this._provider = provider;
        this._logger = logger;
    }

    internal async Task<FirewallResponse> ConfigureFirewallAsync(FirewallRequest request) {
        // ConfigureAwait(false) on the send below keeps the continuation off the caller's
        // synchronization context, so a caller that blocks on the returned task from a UI thread
        // does not deadlock.
        this._logger?.LogDebug("Sending method request...");
        // Each call wraps exactly one request in a fresh RootRequest and reads the reply from the
        // matching property, so the request field and the response field set here must stay paired
        // when a new call is added.
        FirewallResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = request }).ConfigureAwait(false)).Firewall;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<BypassDomainsResponse> ConfigureBypassDomainsAsync(BypassDomainsRequest request) {
        this._logger?.LogDebug("Sending method request...");
        // Bypass rules use their own top-level field in RootRequest, not the Firewall envelope.
        BypassDomainsResponse response = (await this._provider.SendMessageAsync(new RootRequest { BypassDomains = request }).ConfigureAwait(false)).BypassDomains;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<BypassProcessesResponse> ConfigureBypassProcessesAsync(BypassProcessesRequest request) {
        this._logger?.LogDebug("Sending method request...");
        BypassProcessesResponse response = (await this._provider.SendMessageAsync(new RootRequest { BypassProcesses = request }).ConfigureAwait(false)).BypassProcesses;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<ThrottlingResponse> ConfigureThrottlingAsync(ThrottlingRequest request) {
        this._logger?.LogDebug("Sending method request...");
        ThrottlingResponse response = (await this._provider.SendMessageAsync(new RootRequest { Throttling = request }).ConfigureAwait(false)).Throttling;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<RouteViaVpnDomainsResponse> ConfigureRouteViaVpnDomainsAsync(RouteViaVpnDomainsRequest request) {
        this._logger?.LogDebug("Sending method request...");
        // Route-via-VPN rules also use a top-level field, separate from the bypass ones.
        RouteViaVpnDomainsResponse response = (await this._provider.SendMessageAsync(new RootRequest { RouteViaVpnDomains = request }).ConfigureAwait(false)).RouteViaVpnDomains;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<RouteViaVpnProcessesResponse> ConfigureRouteViaVpnProcessesAsync(RouteViaVpnProcessesRequest request) {
        this._logger?.LogDebug("Sending method request...");
        RouteViaVpnProcessesResponse response = (await this._provider.SendMessageAsync(new RootRequest { RouteViaVpnProcesses = request }).ConfigureAwait(false)).RouteViaVpnProcesses;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }


    internal async Task<MethodResponse> EnableKillSwitchAsync() {
        this._logger?.LogDebug("Sending method request...");
        // Unlike the configure and permit wrappers, this reads Firewall.EnableKillSwitch directly,
        // so a reply without a Firewall section throws rather than returning null to the caller.
        MethodResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { EnableKillSwitch = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.EnableKillSwitch;
        return response;
    }

    internal async Task<MethodResponse> DisableKillSwitchAsync() {
        this._logger?.LogDebug("Sending method request...");
        // Reads Firewall.DisableKillSwitch directly, so a reply without a Firewall section throws;
        // callers get either a response object or an exception.
        MethodResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { DisableKillSwitch = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.DisableKillSwitch;
        return response;
    }

    internal async Task<MethodResponse> EnablePreventIpLeakAsync() {
        this._logger?.LogDebug("Sending method request...");
        // Sub-commands of the firewall travel inside a FirewallRequest with only one field set;
        // the reply is read back from the same named field, and the Firewall section is
        // dereferenced without a check.
        MethodResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { EnablePreventIpLeak = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.EnablePreventIpLeak;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<MethodResponse> DisablePreventIpLeakAsync() {
        this._logger?.LogDebug("Sending method request...");
        MethodResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { DisablePreventIpLeak = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.DisablePreventIpLeak;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<PermitProcessResponse> PermitProcessAsync(ProcessRequest request) {
        this._logger?.LogDebug("Sending method request...");
        // Permits go through the Firewall envelope rather than their own top-level field, so the
        // reply is nested one level deeper under Firewall.PermitProcess.
        PermitProcessResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { PermitProcess = request } }).ConfigureAwait(false)).Firewall.PermitProcess;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<MethodResponse> RemoveProcessPermitAsync(ProcessRequest request) {
        this._logger?.LogDebug("Sending method request...");
        // Removing a permit takes the same ProcessRequest shape as granting one; only the envelope
        // field differs.
        MethodResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { RemoveProcessPermit = request } }).ConfigureAwait(false)).Firewall.RemoveProcessPermit;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<MethodResponse> EnableDnsMonitorAsync() {
        this._logger?.LogDebug("Sending method request...");
        // EmptyRequest marks which command is meant; its presence in the field is the whole
        // message.
        MethodResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { EnableDnsMonitor = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.EnableDnsMonitor;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    internal async Task<MethodResponse> DisableDnsMonitorAsync() {
        this._logger?.LogDebug("Sending method request...");
        MethodResponse response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { DisableDnsMonitor = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.DisableDnsMonitor;
        // We don't throw if the object is null because the SDK currently doesn't need this response to perform actions.
        return response;
    }

    /// <summary>
    /// Returns a plain bool rather than a response object, so the service's answer carries no
    /// further detail here.
    /// </summary>
    internal async Task<bool> GetKillSwitchStateAsync() {
        this._logger?.LogDebug("Sending method request...");
        // The result is the IsEnabled flag read through Firewall and GetKillSwitchState, so a
        // reply missing either part throws instead of yielding a value; there is no null result to
        // signal "unknown".
        bool response = (await this._provider.SendMessageAsync(new RootRequest { Firewall = new FirewallRequest { GetKillSwitchState = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.GetKillSwitchState.IsEnabled;
        return response;
    }
}
