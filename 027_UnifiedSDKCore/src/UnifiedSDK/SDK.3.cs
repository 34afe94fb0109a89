/*
 * Exposes log-level, firewall, split-routing, bypass, throttling, Fireshield and DNS-monitor
 * operations on the SDK facade by forwarding each call to a subsystem object reached through
 * _sdKCore. Every method here passes its argument through unchanged and returns the subsystem's
 * response as is, adding no validation or error handling of its own. Each call awaits with
 * ConfigureAwait(false), so the continuation does not resume on the caller's synchronization
 * context.
 */
using System;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Bypass;
using UnifiedSDK.Core.RPC.Fireshield;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.RouteViaVpn;
using UnifiedSDK.Core.RPC.Throttling;

namespace UnifiedSDK {
    
    public partial class SDK : IDisposable {
        
        public async Task<MethodResponse> ConfigureLogLevelAsync(LogLevel logLevel) {
            // Log level goes to the SdkSettings member rather than Firewall or Fireshield, and
            // await rethrows any fault from that task to the caller.
            return await _sdKCore.SdkSettings.ConfigureLogLevelAsync(logLevel).ConfigureAwait(false);
        }
        
        public async Task<FirewallResponse> ConfigureFirewallAsync(
            FirewallRequest request) 
        {
            return await _sdKCore.Firewall.ConfigureFirewallAsync(request)
                .ConfigureAwait(false);
        }
        
        public async Task<RouteViaVpnDomainsResponse> ConfigureRouteViaVpnDomainsAsync(
            RouteViaVpnDomainsRequest request)
        {
            // Route-via-VPN by domain and by process are separate calls on the same Firewall
            // member, so setting one list does not pass the other.
            return await _sdKCore.Firewall.ConfigureRouteViaVpnDomainsAsync(request)
                .ConfigureAwait(false);
        }

        public async Task<RouteViaVpnProcessesResponse> ConfigureRouteViaVpnProcessesAsync(
            RouteViaVpnProcessesRequest request)
        {
            return await _sdKCore.Firewall.ConfigureRouteViaVpnProcessesAsync(request)
                .ConfigureAwait(false);
        }
        
        public async Task<BypassDomainsResponse> ConfigureBypassDomainsAsync(
            BypassDomainsRequest request)
        {
            // Bypass requests also travel through Firewall, the same member that handles
            // route-via-VPN and throttling.
            return await _sdKCore.Firewall.ConfigureBypassDomainsAsync(request)
                .ConfigureAwait(false);
        }
        
        public async Task<BypassProcessesResponse> ConfigureBypassProcessesAsync(
            BypassProcessesRequest request) 
        {
            return await _sdKCore.Firewall.ConfigureBypassProcessesAsync(request)
                .ConfigureAwait(false);
        }
        
        public async Task<ThrottlingResponse> ConfigureThrottlingAsync(
            ThrottlingRequest request) 
        {
            return await _sdKCore.Firewall.ConfigureThrottlingAsync(request)
                .ConfigureAwait(false);
        }

        public async Task<MethodResponse> BuildFireshieldConfigAsync(
            BuildFireshieldConfigRequest request)
        {
            // Building a Fireshield config and applying a custom one are distinct calls, and this
            // facade enforces no order between them.
            return await _sdKCore.Fireshield.BuildFireshieldConfigAsync(request)
                .ConfigureAwait(false);
        }
        
        public async Task<MethodResponse> ApplyCustomFireshieldConfigAsync(
            ApplyCustomFireshieldConfigRequest request)
        {
            return await _sdKCore.Fireshield.ApplyCustomFireshieldConfigAsync(request)
                .ConfigureAwait(false);
        }
        
        public async Task<MethodResponse> DeleteFireshieldConfigAsync()
        {
            return await _sdKCore.Fireshield.DeleteFireshieldConfigAsync()
                .ConfigureAwait(false);
        }
        
        public async Task<MethodResponse> CreateCategoriesFileAsync(
            CreateCategoriesFileRequest request)
        {
            // The categories file and the category rules file are created by separate calls, and
            // neither request is checked against the other here.
            return await _sdKCore.Fireshield.CreateCategoriesFileAsync(request)
                .ConfigureAwait(false);
        }
        
        public async Task<MethodResponse> CreateCategoryRulesFileAsync(
            CreateCategoryRulesFileRequest request)
        {
            return await _sdKCore.Fireshield.CreateCategoryRulesFileAsync(request)
                .ConfigureAwait(false);
        }
        
        public async Task<MethodResponse> DisableDnsMonitorAsync()
        {
            // DNS monitoring is turned off through Firewall, not Fireshield, even though it sits
            // after the Fireshield calls.
            return await _sdKCore.Firewall.DisableDnsMonitorAsync()
                .ConfigureAwait(false);
        }
    }
}
