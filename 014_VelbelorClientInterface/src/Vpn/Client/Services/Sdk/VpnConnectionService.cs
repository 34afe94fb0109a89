// Written for the callers in 014 (no file held it): the VPN connection through UnifiedSDK.Service.
// Connecting hands the service the kill switch, IP-leak protection, local-network protection and
// split-tunnelling settings, gets credentials for the location ("fastest" or a special location: the
// optimal one) and starts the VPN; the state follows the SDK's StateChanged events (first read with
// GetConnectionState); the last connection keeps its location and, once connected, the server's name
// and address (a connection found already up counts as one to the current location). Reconnecting
// disconnects and connects again to the current location. The errors the service reports (SDK
// ErrorOccurred) become the user's error notices.
using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Vpn;
using NLog;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Bypass;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.RouteViaVpn;
using UnifiedSDK.Core.RPC.Vpn;
using Vpn.Client.Interface.Services;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.UserSettings;
using Vpn.Client.Services.VirtualLocation;

namespace Vpn.Client.Services.Sdk
{
    /// <summary>
    /// Keeps one connection state, fed both by the SDK's StateChanged events and by the startup
    /// read in ReadStateAsync; both go through SetState, so subscribers hear StateChanged only when
    /// the mapped state actually changes.
    /// </summary>
    public sealed class VpnConnectionService : IConnectionService, IConnectionStateInfo, IReconnectService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly VpnSession session;
        private readonly IUserSettingsService userSettings;
        private readonly IVirtualLocationService virtualLocationService;
        /// <summary>
        /// Holds its default value until the first event or ReadStateAsync result arrives; only
        /// SetState writes it.
        /// </summary>
        private ConnectionState state;

        public VpnConnectionService(VpnSession session, IUserSettingsService userSettings, IVirtualLocationService virtualLocationService, IErrorNotificationService errorNotificationService)
        {
            this.session = session;
            this.userSettings = userSettings;
            this.virtualLocationService = virtualLocationService;
            // SDK operational states are folded into three client states by ToConnectionState
            // before SetState compares them, so distinct SDK states that all map to Disconnected
            // raise no repeated event.
            session.Sdk.StateChanged += (sender, e) => SetState(ToConnectionState(e.State));
            session.Sdk.ErrorOccurred += (sender, e) => Notify(errorNotificationService, e.Error);
            // Kill-switch and IP-leak changes go to the service at once, even with no connection;
            // the task is discarded, so ApplySafelyAsync logs failures rather than leaving them
            // unobserved.
            userSettings.KillSwitch.ValueChanged += (sender, e) => _ = ApplySafelyAsync(ApplyKillSwitchAsync);
            userSettings.PreventIPLeaks.ValueChanged += (sender, e) => _ = ApplySafelyAsync(ApplyPreventIpLeakAsync);
            // The current state is read off the constructor's thread; until that read or an SDK
            // event reports, State keeps its default, even if a connection is already up.
            Task.Run(ReadStateAsync);
        }

        public event EventHandler<ValueEventArgs<ConnectionState>> StateChanged;

        public ConnectionState State => state;

        /// <summary>
        /// Null until ConnectAsync starts an attempt or SetState sees Connected; afterwards
        /// ConnectAsync, SetState and ReadServerInfoAsync each replace the whole record instead of
        /// editing it.
        /// </summary>
        public LastConnectionInfo LastConnectionInfo { get; private set; }

        public bool CanReconnect => State == ConnectionState.Connected;

        /// <summary>
        /// The token comes first because GetAccessTokenAsync may initialize the service and sign
        /// in; the protections and split-tunnelling lists are then pushed before credentials are
        /// fetched, and StartVpnAsync repeats the kill-switch, IP-leak and route flags in its own
        /// request.
        /// </summary>
        public async Task ConnectAsync(VpnLocation location, Reason reason)
        {
            Logger.Info("Connecting to '{0}' ({1}).", location?.Code, reason);
            var token = await session.GetAccessTokenAsync().ConfigureAwait(false);
            await ApplyKillSwitchAsync().ConfigureAwait(false);
            await ApplyPreventIpLeakAsync().ConfigureAwait(false);
            await ApplySplitTunnelingAsync().ConfigureAwait(false);

            // A null location, a special code and "fastest" in any casing (e.g. "Fastest") all ask
            // the SDK for the optimal node; any other code, e.g. "de", becomes a custom location
            // with that code.
            VpnNode node = location == null || VpnLocation.IsSpecial(location.Code) || string.Equals(location.Code, "fastest", StringComparison.OrdinalIgnoreCase)
                ? new OptimalLocationNode()
                : new VpnCustomLocation { Location = location.Code };
            // The protocol is read once, so the credentials and the LastConnectionInfo record name
            // the same protocol even if the setting changes in between.
            var protocol = session.Protocol;
            var credentials = await session.CallAsync(() => session.Sdk.GetCredentialsAsync(token, node, false, protocol)).ConfigureAwait(false);

            // Set before StartVpnAsync, so when SetState later sees Connected it keeps this
            // attempt instead of building one from the current location; each call draws a fresh
            // attempt id.
            LastConnectionInfo = new LastConnectionInfo
            {
                LastConnectionAttemptId = Guid.NewGuid().ToString(),
                LastConnectionBackendMode = protocol.ToString(),
                LastConnectionLocation = location,
            };

            await session.CallAsync(() => session.Sdk.StartVpnAsync(new StartVpnRequest
            {
                AccessToken = token,
                Credentials = credentials.Credentials,
                EnableKillSwitch = userSettings.KillSwitch.Value,
                EnablePreventIPLeak = userSettings.PreventIPLeaks.Value,
                EnableRouteViaVpn = userSettings.RouteDomains.Value,
#pragma warning disable CS0618 // the service reads BlockLocalNetworks, not LocalNetworks
                BlockLocalNetworks = userSettings.LocalNetworkProtection.Value,
#pragma warning restore CS0618
            })).ConfigureAwait(false);
        }

        public async Task<bool> DisconnectAsync(Reason reason)
        {
            Logger.Info("Disconnecting ({0}).", reason);
            // The kill switch is asked to stay on after stopping exactly when the user has it
            // switched on.
            var response = await session.CallAsync(() => session.Sdk.StopVpnAsync(new StopVpnRequest { KeepKillSwitchEnabled = userSettings.KillSwitch.Value })).ConfigureAwait(false);
            // Only an Ok result counts as success; any other result gives false without throwing.
            // Transport and SDK failures still surface as the exceptions CallAsync raises.
            return response.Result == ResponseResult.Ok;
        }

        public async Task ReconnectAsync()
        {
            // Both steps are tagged as automatic, and the connect goes to the location currently
            // chosen in virtualLocationService, which can differ from LastConnectionInfo's
            // location.
            await DisconnectAsync(VpnConnectionReason.AutomaticOther).ConfigureAwait(false);
            await ConnectAsync(virtualLocationService.CurrentLocation, VpnConnectionReason.AutomaticOther).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the setting's current value rather than anything from the event args, so the
        /// ValueChanged handlers and ConnectAsync push the same state.
        /// </summary>
        private Task ApplyKillSwitchAsync() =>
            userSettings.KillSwitch.Value
                ? session.CallAsync(() => session.Sdk.EnableKillSwitchAsync())
                : session.CallAsync(() => session.Sdk.DisableKillSwitchAsync());

        private Task ApplyPreventIpLeakAsync() =>
            userSettings.PreventIPLeaks.Value
                ? session.CallAsync(() => session.Sdk.EnablePreventIpLeakAsync())
                : session.CallAsync(() => session.Sdk.DisablePreventIpLeakAsync());

        /// <summary>
        /// The switched-on entries of the bypass lists when bypass is on (else bypass is off), and of
        /// the route lists when route-via-VPN is on (else empty route lists).
        /// </summary>
        private async Task ApplySplitTunnelingAsync()
        {
            var sdk = session.Sdk;
            // ExcludeDomains is the single switch for both the domain and the process bypass
            // lists.
            bool bypass = userSettings.ExcludeDomains.Value;
            var bypassDomains = new UpdateBypassDomainsRequest();
            var bypassProcesses = new UpdateBypassProcessesRequest();

            // When bypass is off, the update requests are sent with no entries.
            if (bypass)
            {
                // Only switched-on entries are sent: for example, [{a.com, Excluded=true}, {b.com,
                // Excluded=false}] sends just a.com.
                bypassDomains.Domains.AddRange(userSettings.ExcludedDomainsList.Value.Where(d => d.Excluded).Select(d => d.Domain));
                bypassProcesses.Processes.AddRange(userSettings.ExcludedProcessesList.Value.Where(p => p.Excluded).Select(p => p.Process));
            }

            // The lists are updated first and bypass is toggled afterwards, so enabling it happens
            // with the new lists already in place.
            await session.CallAsync(() => sdk.ConfigureBypassDomainsAsync(new BypassDomainsRequest { UpdateBypassDomains = bypassDomains })).ConfigureAwait(false);
            await session.CallAsync(() => sdk.ConfigureBypassProcessesAsync(new BypassProcessesRequest { UpdateBypassProcesses = bypassProcesses })).ConfigureAwait(false);
            await session.CallAsync(() => sdk.ConfigureBypassDomainsAsync(bypass ? new BypassDomainsRequest { Enable = new EmptyRequest() } : new BypassDomainsRequest { Disable = new EmptyRequest() })).ConfigureAwait(false);
            await session.CallAsync(() => sdk.ConfigureBypassProcessesAsync(bypass ? new BypassProcessesRequest { Enable = new EmptyRequest() } : new BypassProcessesRequest { Disable = new EmptyRequest() })).ConfigureAwait(false);

            var routedDomains = new UpdateRouteViaVpnDomainsRequest();
            var routedProcesses = new UpdateRouteViaVpnProcessesRequest();

            // RouteDomains alone governs both routed domains and routed processes; route-via-VPN
            // itself is switched only through EnableRouteViaVpn in the StartVpnAsync request, not
            // here.
            if (userSettings.RouteDomains.Value)
            {
                routedDomains.Domains.AddRange(userSettings.RoutedDomainsList.Value.Where(d => d.Routed).Select(d => d.Domain));
                routedProcesses.Processes.AddRange(userSettings.RoutedProcessesList.Value.Where(p => p.Routed).Select(p => p.Process));
            }

            await session.CallAsync(() => sdk.ConfigureRouteViaVpnDomainsAsync(new RouteViaVpnDomainsRequest { UpdateRouteViaVpnDomains = routedDomains })).ConfigureAwait(false);
            await session.CallAsync(() => sdk.ConfigureRouteViaVpnProcessesAsync(new RouteViaVpnProcessesRequest { UpdateRouteViaVpnProcesses = routedProcesses })).ConfigureAwait(false);
        }

        /// <summary>
        /// Wraps the discarded setting pushes; any exception, including ServiceUnavailableException
        /// from CallAsync, is logged and not rethrown.
        /// </summary>
        private static async Task ApplySafelyAsync(Func<Task> apply)
        {
            try
            {
                await apply().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot hand a setting to the service.");
            }
        }

        /// <summary>
        /// Calls the SDK directly rather than through session.CallAsync, so every failure is only
        /// logged and the state then waits for StateChanged events.
        /// </summary>
        private async Task ReadStateAsync()
        {
            try
            {
                var response = await session.Sdk.GetConnectionStateAsync().ConfigureAwait(false);
                SetState(ToConnectionState(response.OperationalState));
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot read the connection state from the service.");
            }
        }

        private void SetState(ConnectionState newState)
        {
            // Equal states return early, so neither the server-info read nor StateChanged repeats;
            // for example, two TunnelConnected events in a row fire once.
            if (newState == state)
            {
                return;
            }

            state = newState;

            // A connection found already up (the service keeps it when the client starts) was no
            // attempt of this client: it is taken as one to the current location.
            if (newState == ConnectionState.Connected && LastConnectionInfo == null)
            {
                LastConnectionInfo = new LastConnectionInfo
                {
                    LastConnectionAttemptId = Guid.NewGuid().ToString(),
                    LastConnectionBackendMode = session.Protocol.ToString(),
                    LastConnectionLocation = virtualLocationService.CurrentLocation,
                };
            }

            // Runs on every transition into Connected, whether the attempt came from ConnectAsync
            // or from the fallback above; the read is not awaited, so StateChanged fires before
            // the server's name and address are known.
            if (newState == ConnectionState.Connected)
            {
                _ = ReadServerInfoAsync(LastConnectionInfo);
            }

            // Raised after state and LastConnectionInfo are updated, so handlers that read them
            // see the new values; server details may still be missing.
            StateChanged?.Invoke(this, new ValueEventArgs<ConnectionState>(newState));
        }

        /// <summary>
        /// Builds a new record that copies the attempt's id, mode and location and adds the
        /// server's IPv4 and name; if the read fails, the record without server details stays.
        /// </summary>
        private async Task ReadServerInfoAsync(LastConnectionInfo attempt)
        {
            try
            {
                var server = await session.Sdk.GetConnectedServerInfoAsync().ConfigureAwait(false);
                LastConnectionInfo = new LastConnectionInfo
                {
                    LastConnectionAttemptId = attempt.LastConnectionAttemptId,
                    LastConnectionBackendMode = attempt.LastConnectionBackendMode,
                    LastConnectionLocation = attempt.LastConnectionLocation,
                    LastConnectionLocationAddress = server.IPv4,
                    LastConnectionServerName = server.Name,
                };
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot read the connected server.");
            }
        }

        private static void Notify(IErrorNotificationService notices, OperationalError error)
        {
            // Logged before the switch, so None is logged as well.
            Logger.Warn("The service reports {0}.", error);

            // Each listed error picks one notice and None shows nothing; any other value,
            // including one added to the SDK later, gets the generic cannot-connect notice.
            switch (error)
            {
                case OperationalError.None:
                    break;
                case OperationalError.NoInternetConnection:
                    notices.ShowNoInternetConnectionError();
                    break;
                case OperationalError.ErrorTunDevice:
                    notices.ShowAdapterError();
                    break;
                case OperationalError.InvalidTunnelNetworkIndefaceIndex:
                    notices.ShowAdapterRemovedError();
                    break;
                case OperationalError.InvalidVpnProtocol:
                    notices.ShowProtocolSettingsError();
                    break;
                case OperationalError.DcnBlockedBw:
                    notices.ShowTrafficExceeded();
                    break;
                case OperationalError.DcnSrvFull:
                    notices.ShowLocationUnavailableError();
                    break;
                default:
                    notices.ShowCantConnect();
                    break;
            }
        }

        /// <summary>
        /// Only TunnelConnecting and TunnelConnected are told apart; every other operational state
        /// reads as Disconnected.
        /// </summary>
        private static ConnectionState ToConnectionState(OperationalState operationalState)
        {
            switch (operationalState)
            {
                case OperationalState.TunnelConnecting:
                    return ConnectionState.Connecting;
                case OperationalState.TunnelConnected:
                    return ConnectionState.Connected;
                default:
                    return ConnectionState.Disconnected;
            }
        }
    }
}
