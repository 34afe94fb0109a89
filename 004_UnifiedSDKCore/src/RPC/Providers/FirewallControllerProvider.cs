/*
 * Maps each firewall, bypass, route-via-VPN and throttling operation onto one field of a
 * RootRequest and sends it through the shared ControllerProvider. Every method logs a debug line
 * and wraps its argument, or an EmptyRequest marker, in the matching request slot. It then awaits
 * ControllerProvider.SendMessageAsync and reads back the same-named slot of the RootResponse.
 * Transport failures and replies carrying an Error arrive as SdkException from the provider, so
 * these methods only return replies that came back without a top-level Error.
 */
namespace UnifiedSDK.Core.RPC.Providers
{
    using Microsoft.Extensions.Logging;
    using System.Threading.Tasks;
    using UnifiedSDK.Core.Model;
    using UnifiedSDK.Core.Model.Enums;
    using UnifiedSDK.Core.RPC.Bypass;
    using UnifiedSDK.Core.RPC.Firewall;
    using UnifiedSDK.Core.RPC.RouteViaVpn;
    using UnifiedSDK.Core.RPC.Throttling;

    using ILogger = Microsoft.Extensions.Logging.ILogger;

    /// <summary>
    /// Provides firewall related controller methods.
    /// </summary>
    internal class FirewallControllerProvider
    {
        /// <summary>
        /// Shared with the other sub-providers; its lock serializes these calls with every other
        /// controller request.
        /// </summary>
        private readonly ControllerProvider provider;
        private readonly ILogger logger;

        /// <summary>
        /// Only stores its arguments; a null logger is accepted because every log call uses the
        /// null-conditional operator.
        /// </summary>
        internal FirewallControllerProvider(ControllerProvider provider, ILogger logger)
        {
            this.provider = provider;
            this.logger = logger;
        }

        /// <summary>
        /// Passes the caller's FirewallRequest through unchanged, so any combination of its fields
        /// goes out in one message and the whole FirewallResponse comes back.
        /// </summary>
        internal async Task<FirewallResponse> ConfigureFirewallAsync(FirewallRequest request)
        {
            this.logger?.LogDebug($"{nameof(this.ConfigureFirewallAsync)} called.");

            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = request }).ConfigureAwait(false)).Firewall;
        }

        /// <summary>
        /// Bypass and route-via-VPN settings use their own top-level RootRequest slots rather than
        /// the Firewall section.
        /// </summary>
        internal async Task<BypassDomainsResponse> ConfigureBypassDomainsAsync(BypassDomainsRequest request)
        {
            this.logger?.LogDebug($"{nameof(this.ConfigureBypassDomainsAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { BypassDomains = request }).ConfigureAwait(false)).BypassDomains;
        }

        internal async Task<BypassProcessesResponse> ConfigureBypassProcessesAsync(BypassProcessesRequest request)
        {
            this.logger?.LogDebug($"{nameof(this.ConfigureBypassProcessesAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { BypassProcesses = request }).ConfigureAwait(false)).BypassProcesses;
        }

        /// <summary>
        /// Throttling also has its own RootRequest slot and response section.
        /// </summary>
        internal async Task<ThrottlingResponse> ConfigureThrottlingAsync(ThrottlingRequest request)
        {
            this.logger?.LogDebug($"{nameof(this.ConfigureThrottlingAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Throttling = request }).ConfigureAwait(false)).Throttling;
        }

        internal async Task<RouteViaVpnDomainsResponse> ConfigureRouteViaVpnDomainsAsync(RouteViaVpnDomainsRequest request)
        {
            this.logger?.LogDebug($"{nameof(this.ConfigureRouteViaVpnDomainsAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { RouteViaVpnDomains = request }).ConfigureAwait(false)).RouteViaVpnDomains;
        }

        internal async Task<RouteViaVpnProcessesResponse> ConfigureRouteViaVpnProcessesAsync(RouteViaVpnProcessesRequest request)
        {
            this.logger?.LogDebug($"{nameof(this.ConfigureRouteViaVpnProcessesAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { RouteViaVpnProcesses = request }).ConfigureAwait(false)).RouteViaVpnProcesses;
        }

        /// <summary>
        /// The toggle methods build a FirewallRequest with one EmptyRequest field set. The presence
        /// of that field selects the operation, and the MethodResponse is read back from the same
        /// field of the reply.
        /// </summary>
        internal async Task<MethodResponse> EnableKillSwitchAsync()
        {
            this.logger?.LogDebug($"{nameof(this.EnableKillSwitchAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { EnableKillSwitch = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.EnableKillSwitch;
        }

        internal async Task<MethodResponse> DisableKillSwitchAsync()
        {
            this.logger?.LogDebug($"{nameof(this.DisableKillSwitchAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { DisableKillSwitch = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.DisableKillSwitch;
        }

        internal async Task<MethodResponse> EnablePreventIpLeakAsync()
        {
            this.logger?.LogDebug($"{nameof(this.EnablePreventIpLeakAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { EnablePreventIpLeak = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.EnablePreventIpLeak;
        }

        internal async Task<MethodResponse> DisablePreventIpLeakAsync()
        {
            this.logger?.LogDebug($"{nameof(this.DisablePreventIpLeakAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { DisablePreventIpLeak = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.DisablePreventIpLeak;
        }

        /// <summary>
        /// Permitting and removing a permit share ProcessRequest but differ in reply type:
        /// permitting returns PermitProcessResponse, removal returns a plain MethodResponse.
        /// </summary>
        internal async Task<PermitProcessResponse> PermitProcessAsync(ProcessRequest request)
        {
            this.logger?.LogDebug($"{nameof(this.PermitProcessAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { PermitProcess = request } }).ConfigureAwait(false)).Firewall.PermitProcess;
        }

        internal async Task<MethodResponse> RemoveProcessPermitAsync(ProcessRequest request)
        {
            this.logger?.LogDebug($"{nameof(this.RemoveProcessPermitAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { RemoveProcessPermit = request } }).ConfigureAwait(false)).Firewall.RemoveProcessPermit;
        }

        /// <summary>
        /// Uses the same EmptyRequest pattern as the kill-switch toggles, applied to the DNS
        /// monitor.
        /// </summary>
        internal async Task<MethodResponse> EnableDnsMonitorAsync()
        {
            this.logger?.LogDebug($"{nameof(this.EnableDnsMonitorAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { EnableDnsMonitor = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.EnableDnsMonitor;
        }

        internal async Task<MethodResponse> DisableDnsMonitorAsync()
        {
            this.logger?.LogDebug($"{nameof(this.DisableDnsMonitorAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { DisableDnsMonitor = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.DisableDnsMonitor;
        }

        /// <summary>
        /// Unlike the other methods, returns a bool by reading IsEnabled from the
        /// GetKillSwitchState reply rather than returning the reply object.
        /// </summary>
        internal async Task<bool> GetKillSwitchStateAsync()
        {
            this.logger?.LogDebug($"{nameof(this.GetKillSwitchStateAsync)} called.");

            return (await this.provider.SendMessageAsync(new RootRequest() { Firewall = new FirewallRequest() { GetKillSwitchState = new EmptyRequest() } }).ConfigureAwait(false)).Firewall.GetKillSwitchState.IsEnabled;
        }
    }
}
