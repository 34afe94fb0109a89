/*
 * Wraps the management channel's RPC work so that failures are logged under the calling member's
 * name and rethrown as the exception built by CreateFaultException. It also queries VPN locations,
 * trying the SDK service first and falling back to configuration discovery. Reconnection is a
 * disconnect, a fixed pause and a connect, with any failure passed to the network event handler.
 * Subscription and privacy-policy lookups go through the same wrapper or discovery observables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading.Tasks;
using Foundation.Analytics.Core;
using Foundation.Analytics.Model.AppLifecycle;
using Foundation.Analytics.Model.Telemetry;
using Foundation.Common.Backend;
using Foundation.Common.DataProvider;
using Foundation.Common.Json;
using Foundation.Common.Memory;
using Foundation.Common.Reactive;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Rpc.Token;
using Foundation.Common.Support;
using Foundation.Common.Support.Crash;
using Foundation.Common.Support.LogCapturing;
using Foundation.Common.TokenExpiration;
using Foundation.Common.Window;
using Foundation.ServiceDiscovery.Configuration;
using Foundation.ServiceDiscovery.Configuration.PrivacyPolicyUpdate;
using Foundation.ServiceDiscovery.Configuration.VirtualLocations;
using Foundation.Support;
using Foundation.Tracking;
using Foundation.Tracking.Model;
using Foundation.UnifiedAuthentication;
using Foundation.UnifiedAuthentication.Model;
using Foundation.Vpn;
using Foundation.Vpn.Analytics;
using Foundation.Vpn.Analytics.Rpc;
using Foundation.Vpn.BandwidthLimit;
using Foundation.Vpn.Errors;
using Calnoren.Common;
using Calnoren.Common.Wcf;
using Calnoren.Service.Account;
using NLog;
using EnableState = Foundation.Diagnostics.EnableState;

namespace Calnoren.Service.Application
{
    public sealed partial class ManagementChannelImpl : Common.Rpc.IManagementChannel
    {
        /// <summary>
        /// The compiler fills caller through CallerMemberName, so a call from
        /// GetSubscriptionStatusInternal logs and faults under "GetSubscriptionStatusInternal". Any
        /// exception from the action, including one thrown synchronously before a task exists, ends
        /// in the catch.
        /// </summary>
        private async Task<TResult> SafeInvokeAsync<TResult>(Func<Task<TResult>> action, [CallerMemberName] string caller = "")
        {
            try
            {
                return await action().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Newlines are stripped from the caller name so the log entry stays on one line.
                Logger.Error(e, "Rpc call failure on {0}", caller.Replace(Environment.NewLine, string.Empty));
                // GetBaseException returns the innermost exception, so an AggregateException
                // wrapping a timeout yields the timeout's message rather than the wrapper's.
                var message = e.GetBaseException().Message;
                throw CreateFaultException(caller, message);
            }
        }

        /// <summary>
        /// This overload handles the same failures as the parameterless one but forwards one
        /// argument. Call sites can pass a method group plus its argument without building a
        /// closure.
        /// </summary>
        private async Task<TResult> SafeInvokeAsync<TArg1, TResult>(Func<TArg1, Task<TResult>> action, TArg1 arg1, [CallerMemberName] string caller = "")
        {
            try
            {
                return await action(arg1).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Rpc call failure on {0}", caller.Replace(Environment.NewLine, string.Empty));
                var message = e.GetBaseException().Message;
                throw CreateFaultException(caller, message);
            }
        }

        /// <summary>
        /// This overload forwards two arguments, with the same logging and fault conversion.
        /// </summary>
        private async Task<TResult> SafeInvokeAsync<TArg1, TArg2, TResult>(Func<TArg1, TArg2, Task<TResult>> action, TArg1 arg1, TArg2 arg2, [CallerMemberName] string caller = "")
        {
            try
            {
                return await action(arg1, arg2).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Rpc call failure on {0}", caller.Replace(Environment.NewLine, string.Empty));
                string message = e.GetBaseException().Message;
                throw CreateFaultException(caller, message);
            }
        }

        /// <summary>
        /// This overload forwards three arguments, with the same logging and fault conversion.
        /// </summary>
        private async Task<TResult> SafeInvokeAsync<TArg1, TArg2, TArg3, TResult>(Func<TArg1, TArg2, TArg3, Task<TResult>> action, TArg1 arg1, TArg2 arg2, TArg3 arg3, [CallerMemberName] string caller = "")
        {
            try
            {
                return await action(arg1, arg2, arg3).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Rpc call failure on {0}", caller.Replace(Environment.NewLine, string.Empty));
                string message = e.GetBaseException().Message;
                throw CreateFaultException(caller, message);
            }
        }

        private async Task<SubscriptionStatus> GetSubscriptionStatusInternal(bool invalidate)
        {
            // The method group binds as Func<bool, Task<SubscriptionStatus>>, and invalidate is
            // forwarded unchanged as its single argument.
            return await SafeInvokeAsync(_purchaseFacade.GetSubscriptionStatus, invalidate);
        }

        private async Task<SubscriptionConfiguration> GetSubscriptionConfigurationInternal(bool invalidate)
        {
            return await SafeInvokeAsync(_purchaseFacade.QuerySubscriptionConfiguration, invalidate);
        }

        private async Task<IEnumerable<VpnLocation>> QueryVirtualLocations()
        {
            try
            {
                var locations = await _sdkVirtualLocationService.GetSDKVpnLocationsAsync().ConfigureAwait(false);
                // Special locations are fetched only while the cache is null or empty, so later
                // successful queries reuse them. If this fetch throws, the catch discards the SDK
                // locations already obtained and returns the configuration list instead.
                if (_specialLocations == null || !_specialLocations.Any())
                {
                    _specialLocations = await GetSpecialLocationsAsync().ConfigureAwait(false);
                }
                return locations;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error querying the locations");
                // This fallback is awaited outside the try, so an exception here propagates to the
                // caller.
                return await QueryVirtualLocationsFromConfiguration().ConfigureAwait(false);
            }
        }

        private async Task<IEnumerable<VpnLocation>> QueryVirtualLocationsFromConfiguration()
        {
            // This awaits the next settings value produced by the discoverer's observable.
            VirtualLocationsSettings settings = await _virtualLocationsDiscoverer.GetObservable().GetNextAsync().ConfigureAwait(false);
            // Select is lazy, so CreateVpnLocation runs each time the returned sequence is
            // enumerated, not here.
            return settings.Locations.Select(CreateVpnLocation);
        }

        private async Task ReconnectInternal()
        {
            try
            {
                // Disconnect must finish before the pause and the new connect; both steps carry
                // the Reconnect reason.
                await InternalDisconnect(VpnConnectionReason.Reconnect);
                // This fixed five-second gap separates the disconnect from the reconnect attempt.
                await Task.Delay(TimeSpan.FromSeconds(5.0));
                await InternalConnect(VpnConnectionReason.Reconnect);
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the returned task completes normally and
                // callers learn of the failure only through the network error handler.
                Logger.Error(e, "The VPN reconnection throw an unhandled exception. Propagating error event.");
                _networkEventHandler.HandleNetworkError(e);
            }
        }

        private async Task<PrivacyPolicyUpdateInfoRaw> GetPrivacyPolicyUpdateInternal()
        {
            // This returns the next value from the privacy-policy discovery observable without
            // wrapping it in SafeInvokeAsync.
            return await _privacyPolicyUpdateServiceDiscovery.GetObservable().GetNextAsync().ConfigureAwait(false);
        }
    }
}
