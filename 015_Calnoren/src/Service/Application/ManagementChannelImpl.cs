/*
 * Manages the service's side of the connection to UI clients and forwards their tracking events.
 * Each connected callback channel becomes a target of the events broadcaster, and connection also
 * starts a background refresh of the subscription configuration. Channels that close or fault are
 * handed to RemoveCallbackChannel, and channels that fail during dispatch with a termination or
 * abort are removed from the broadcaster. A faulted client channel also disconnects the VPN.
 * Whether auto-connect is enabled depends on whether any broadcaster target exists and on
 * paid-only and premium status.
 */
namespace Calnoren.Service.Application
{
    using Foundation.Analytics;
    using Foundation.Analytics.Crash;
    using Foundation.Common;
    using Foundation.Common.Extensions;
    using Foundation.Common.Linq;
    using Foundation.Common.Net;
    using Foundation.Common.Notifications;
    using Foundation.Common.Serialization;
    using Foundation.Common.Threading;
    using Foundation.Common.Versioning;
    using Foundation.Composition;
    using Foundation.Diagnostics;
    using Foundation.Firewall;
    using Foundation.Firewall.FilteringPlatform;
    using Foundation.Firewall.NetFilter;
    using Foundation.Calnoren.Common.Support.Serialization;
    using Foundation.Networking;
    using Foundation.Premium;
    using Foundation.Rpc;
    using Foundation.ServiceDiscovery;
    using Foundation.Sentry;
    using Foundation.Sentry.Common.Extensions;
    using Foundation.Tracking;
    using Foundation.Tracking.Distribution.Events;
    using Foundation.Update;
    using Foundation.Vpn;
    using Foundation.Vpn.Auto.Connect;
    using Foundation.Vpn.Tunnel;
    using Foundation.ServiceDiscovery.Unified;
    using Calnoren.AppServices;
    using Calnoren.AppServices.Trial;
    using Calnoren.Common;
    using Calnoren.Common.Rpc;
    using Calnoren.Common.Support;
    using Calnoren.Common.Support.Rpc;
    using Calnoren.Common.Wcf;
    using Calnoren.Service.Backend.Analytics;
    using Calnoren.Service.Backend.Application;
    using Calnoren.Service.Backend.Purchase;
    using Calnoren.Service.Backend.Support;
    using Calnoren.Service.Backend.Tracking;
    using Calnoren.Service.Backend.VpnConnection;
    using Calnoren.Service.Common;
    using Calnoren.Service.UnifiedRpc;
    using Calnoren.Service.Firewall;
    using Calnoren.Service.Management;
    using Calnoren.Service.Management.Firewall;
    using Microsoft.Win32;
    using NLog;
    using SystemNamespace = System;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Tunnel;
    using static Microsoft.Win32.Registry;
    using ConfigurationStore = Foundation.UnifiedApi.ConfigurationStore;

    using Foundation.Common.Application;
    using Int = Foundation.Common.Int;
    using UnauthorizedAccessException = System.UnauthorizedAccessException;
    using Foundation.UnifiedApi;
    using Foundation.Backend;
    using System.Runtime.CompilerServices;

    public sealed partial class ManagementChannelImpl : IManagementChannel
    {
        /// <summary>
        /// Runs once, before the type is first used, so BitCodec can encode GeneralSettingsData and
        /// NetworkSettingsData by the time any channel traffic is handled.
        /// </summary>
        static ManagementChannelImpl()
        {
            BitCodec.RegisterCodec(DataContractCodec.Create<GeneralSettingsData>());
            BitCodec.RegisterCodec(DataContractCodec.Create<NetworkSettingsData>());
        }

        #region Callbacks
        
        /// <summary>
        /// Called when the client connects the callback channel
        /// </summary>
        private void HandleClientChannelConnected(object sender, SystemNamespace.EventArgs args)
        {
            // The sender is cast directly, so a sender that does not implement IManagementEvents
            // throws InvalidCastException here.
            var channel = (IManagementEvents)sender;
            _eventsBroadcaster.AddTarget(channel);

            // Fetch the subscription configuration if outdated
            Task.Run(_purchaseFacade.UpdateSubscriptionConfigurationIfOutdated);
        }

        /// <summary>
        /// Called when the client channel faults
        /// </summary>
        private void HandleClientChannelFaulted(object sender, SystemNamespace.EventArgs e)
        {
            // A disconnect is issued only when the VPN is not already disconnected, with
            // VpnConnectionReason.System as the reason.
            if (!_vpnConnectionService.IsDisconnected())
            {
                //Disconnect so when the UI recovers, it's in a known disconnected state
                _vpnConnectionService.Disconnect(VpnConnectionReason.System);
            }
        }

        private bool AreUiClientConnected()
        {
            // A UI counts as connected while the broadcaster holds at least one target, i.e. a
            // channel added on connect and not yet removed.
            return !_eventsBroadcaster.IsTargetCollectionEmpty();
        }

        /// <summary>
        /// Waits for a UI client connect.
        /// </summary>
        /// <param name="timeout">the amount of time to wait before returning false</param>
        /// <returns>true if the UI client connected within the given timeout, otherwise false.</returns>
        private Task<bool> WaitForUiClientConnected(SystemNamespace.TimeSpan timeout)
        {
            // Uses CancellationToken.None, so the only way the wait ends early is the predicate
            // becoming true; otherwise it yields false after the timeout.
            return TaskServices.WaitUntil(AreUiClientConnected, timeout, CancellationToken.None);
        }

        /// <summary>
        /// Called when the GDPR consent changes for the user.
        /// </summary>
        private void HandleGdprPolicyAcceptedChanged(object sender, ValueEventArgs<Bool> args)
        {
            // The Bool value is cast explicitly to bool before it is broadcast to the UI targets.
            _eventsBroadcaster.OnGdprPolicyAcceptedChanged((bool)args.Value);
        }

        /// <summary>
        /// Called when the client closes the callback channel
        /// </summary>
        private void HandleClosing(object sender, SystemNamespace.EventArgs args)
        {
            Logger.Trace("Tracking ui closing");
            // Closing and faulting both record ApplicationClosed, so the event does not tell a
            // clean close from a fault.
            _eventTracker.Track(EventName.ApplicationClosed);
            RemoveCallbackChannel((IManagementEvents)sender);
        }

        /// <summary>
        /// Called when the client faults the callback channel
        /// </summary>
        private void HandleFaulted(object sender, SystemNamespace.EventArgs args)
        {
            Logger.Trace("Tracking ui faulted");
            _eventTracker.Track(EventName.ApplicationClosed);
            RemoveCallbackChannel((IManagementEvents)sender);
        }

        private void UpdateNetworkChangeManagerEnabledState()
        {
            // Enabled only with a UI connected and no paid-only restriction on a non-premium user:
            // with a UI connected, paid-only true and premium false gives false, while paid-only
            // true and premium true gives true.
            _autoConnectPropertiesProvider.IsEnabled = AreUiClientConnected()
                && !(_paidOnlyService.IsPaidOnly() && !_userStatus.IsPremium);
        }
        #endregion Callbacks

        public void GenerateServiceCrash()
        {
            // The exception is thrown on a thread of its own, where nothing catches it, and an
            // unhandled exception on such a thread ends the process.
            new SystemNamespace.Threading.Thread(() =>
            {
                throw new SystemNamespace.NullReferenceException();
            }).Start();
        }

        #region Tracking

        public async Task TrackEvent(string eventName, string eventBody)
        {
            // Stays null when the body is empty or whitespace, or when parsing fails, and the
            // event is then passed on with null properties.
            Dictionary<string, object> properties = null;
            if (!string.IsNullOrWhiteSpace(eventBody))
            {
                try
                {
                    // Deserialization runs on the thread pool; a failure is reported through
                    // TrackJsonDeserializeException instead of reaching the caller.
                    properties = await Task.Run(() => JSON.Deserialize<Dictionary<string, object>>(eventBody));
                }
                catch (SystemNamespace.Exception e)
                {
                    TrackJsonDeserializeException(e);
                }
            }

            TrackEvent(eventName, properties);
        }

        private void TrackEvent(string eventName, IReadOnlyDictionary<string, object> properties)
        {
            // The name is matched ordinally and case-sensitively, and for this name the pairs
            // become global properties attached by the super-property appender, rather than being
            // tracked as an event.
            if (string.Equals(eventName, "AppProperty.Store", SystemNamespace.StringComparison.Ordinal))
            {
                foreach (var (key, value) in properties)
                {
                    _superPropertyAppender.AddGlobalProperty(key, value);
                }
            }
            else
            {
                _eventTracker.Track(eventName, properties);
            }
        }

        private void TrackAppStartEvent()
        {
            // The command is resolved from the service registry on every call, not cached.
            _serviceRegistry.GetInstance<AppStartEventCommand>().Execute();
        }

        #endregion Tracking

        private void InitializeDispatcherExceptionHandling(ManagementEventAsyncBroadcaster eventsBroadcaster)
        {
            // Without this subscription, exceptions raised while dispatching callbacks would not
            // reach HandleDispatchException.
            eventsBroadcaster.DispatchException += HandleDispatchException;
        }

        private void HandleDispatchException(object sender, DispatchExceptionEventArgs args)
        {
            var exception = args.Exception;
            // Dispatch failures without an exception are ignored.
            if (exception == null)
            {
                return;
            }

            // Terminated or aborted channels are removed so later broadcasts skip them; any other
            // exception is only logged, and its target stays registered.
            if (exception is ChannelTerminatedException || exception is CommunicationObjectAbortedException)
            {
                _eventsBroadcaster.RemoveTarget(args.Source);
            }
            else
            {
                Logger.Error(exception, $"Exception in UI callback");
            }
        }
    }
}
