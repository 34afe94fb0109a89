/*
 * Tracks the VPN's connection state and reconnects it through the SDK object. The state starts at
 * the enum's first value, Idle, and changes only through SetState, which both the SDK's
 * StateChanged handler and the one-off startup read call. ConnectionStateChanged is raised only
 * when the mapped value differs from the stored one. ReconnectVpnAsync runs stop, split-tunnelling
 * setup, credentials and start in that order, and any failure along the way is logged and
 * swallowed, so its task completes normally either way.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mystique.Infrastructure.MystiqueSettings;
using Mystique.Shared;
using Mystique.Vpn.EventArgs;
using NLog;
using UnifiedSDK;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Bypass;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.RouteViaVpn;
using UnifiedSDK.Core.RPC.Vpn;

namespace Mystique.Vpn
{
	/// <summary>
	/// The VPN connection through UnifiedSDK.Service: the state follows the SDK's StateChanged
	/// events (first read with GetConnectionState); reconnecting stops the VPN, hands the service
	/// the split-tunnelling lists, gets credentials for the location and starts the VPN again.
	/// </summary>
	public sealed class VpnConnectionService : IVpnConnectionService
	{
		private readonly SDK sdk;
		private readonly ISettingsProvider settingsProvider;
		private readonly ILogger logger;
		/// <summary>
		/// Stays Idle until the service reports otherwise, so a first report of Idle raises no
		/// event.
		/// </summary>
		private VpnConnectionState connectionState;

		public VpnConnectionService(SDK sdk, ISettingsProvider settingsProvider, ILogger logger)
		{
			Check.NotNull(sdk, nameof(sdk));
			this.sdk = sdk;
			this.settingsProvider = settingsProvider;
			this.logger = logger;

			// Subscribing before the initial read means state changes reported while that read is
			// in flight still reach SetState.
			sdk.StateChanged += (sender, e) => SetState(ToConnectionState(e.State));
			// Fire-and-forget: the constructor returns at once, and the read's outcome arrives
			// later, on a thread-pool thread.
			Task.Run(ReadStateAsync);
		}

		public event EventHandler<VpnConnectionStateChangedEventArgs> ConnectionStateChanged;

		public VpnConnectionState ConnectionState => connectionState;

		public async Task ReconnectVpnAsync(string accessToken, string carrierId, VpnNode location, Protocol protocol)
		{
			Check.NotNull(location, nameof(location));
			logger.Info("Reconnecting (carrier {0}) to '{1}' over {2}.", carrierId, location.ServerRepresentation, protocol);

			try
			{
				// The kill-switch state is read before stopping and passed to both stop and start,
				// so a reconnect leaves it as it was.
				bool killSwitch = await sdk.GetKillSwitchStateAsync().ConfigureAwait(false);
				await sdk.StopVpnAsync(new StopVpnRequest { KeepKillSwitchEnabled = killSwitch }).ConfigureAwait(false);

				// Runs between stop and start, so the restarted tunnel is given the lists as they
				// are at this moment.
				await ApplySplitTunnelingAsync().ConfigureAwait(false);

				// A refused credentials request throws here, so StartVpnAsync is skipped and the
				// VPN stays stopped.
				var credentials = EnsureOk(await sdk.GetCredentialsAsync(accessToken, location, false, protocol).ConfigureAwait(false));
				EnsureOk(await sdk.StartVpnAsync(new StartVpnRequest
				{
					AccessToken = accessToken,
					Credentials = credentials.Credentials,
					EnableKillSwitch = killSwitch,
					EnableRouteViaVpn = settingsProvider.IsRouteViaVpnEnabled
				}).ConfigureAwait(false));
			}
			catch (Exception e)
			{
				// Not rethrown: callers learn of a failed reconnect only from the log and the
				// state events.
				logger.Error(e, "Reconnect failed.");
			}
		}

		/// <summary>
		/// The switched-on entries of the bypass lists when bypass is on (else bypass is off), and
		/// of the route lists when route-via-VPN is on (else empty route lists).
		/// </summary>
		private async Task ApplySplitTunnelingAsync()
		{
			bool bypass = settingsProvider.IsBypassVpnEnabled;
			var bypassDomains = new UpdateBypassDomainsRequest();
			var bypassProcesses = new UpdateBypassProcessesRequest();
			if (bypass)
			{
				// Only switched-on entries are sent, and a null list counts as empty; for example,
				// [{a, on}, {b, off}] sends just a.
				bypassDomains.Domains.AddRange(settingsProvider.BypassedDomains?.Where(d => d.IsBypassed).Select(d => d.Domain) ?? Enumerable.Empty<string>());
				bypassProcesses.Processes.AddRange(settingsProvider.BypassedProcesses?.Where(p => p.IsBypassed).Select(p => p.Process) ?? Enumerable.Empty<string>());
			}

			// The lists are updated before bypass is enabled or disabled; with bypass off, empty
			// lists are sent and then bypass is disabled.
			await sdk.ConfigureBypassDomainsAsync(new BypassDomainsRequest { UpdateBypassDomains = bypassDomains }).ConfigureAwait(false);
			await sdk.ConfigureBypassProcessesAsync(new BypassProcessesRequest { UpdateBypassProcesses = bypassProcesses }).ConfigureAwait(false);
			await sdk.ConfigureBypassDomainsAsync(bypass ? new BypassDomainsRequest { Enable = new EmptyRequest() } : new BypassDomainsRequest { Disable = new EmptyRequest() }).ConfigureAwait(false);
			await sdk.ConfigureBypassProcessesAsync(bypass ? new BypassProcessesRequest { Enable = new EmptyRequest() } : new BypassProcessesRequest { Disable = new EmptyRequest() }).ConfigureAwait(false);

			var routedDomains = new UpdateRouteViaVpnDomainsRequest();
			var routedProcesses = new UpdateRouteViaVpnProcessesRequest();
			// Route-via-VPN is not switched on or off here; StartVpnRequest.EnableRouteViaVpn
			// carries that.
			if (settingsProvider.IsRouteViaVpnEnabled)
			{
				routedDomains.Domains.AddRange(settingsProvider.RoutedDomains?.Where(d => d.IsRouted).Select(d => d.Domain) ?? Enumerable.Empty<string>());
				routedProcesses.Processes.AddRange(settingsProvider.RoutedProcesses?.Where(p => p.IsRouted).Select(p => p.Process) ?? Enumerable.Empty<string>());
			}

			await sdk.ConfigureRouteViaVpnDomainsAsync(new RouteViaVpnDomainsRequest { UpdateRouteViaVpnDomains = routedDomains }).ConfigureAwait(false);
			await sdk.ConfigureRouteViaVpnProcessesAsync(new RouteViaVpnProcessesRequest { UpdateRouteViaVpnProcesses = routedProcesses }).ConfigureAwait(false);
		}

		/// <summary>
		/// A procedure the service refused comes back as an answer, not as an SdkException.
		/// </summary>
		private static T EnsureOk<T>(T response) where T : MethodResponse
		{
			// The exception message reads as the result name, a colon and the service's message.
			if (response.Result != ResponseResult.Ok)
			{
				throw new InvalidOperationException(response.Result + ": " + response.Message);
			}

			return response;
		}

		private async Task ReadStateAsync()
		{
			try
			{
				var response = await sdk.GetConnectionStateAsync().ConfigureAwait(false);
				SetState(ToConnectionState(response.OperationalState));
			}
			catch (Exception e)
			{
				// A failed read leaves the state unchanged; later StateChanged events still update
				// it.
				logger.Warn(e, "Cannot read the connection state from the service.");
			}
		}

		private void SetState(VpnConnectionState state)
		{
			if (state == connectionState)
			{
				return;
			}

			connectionState = state;
			ConnectionStateChanged?.Invoke(this, new VpnConnectionStateChangedEventArgs(state));
		}

		private static VpnConnectionState ToConnectionState(OperationalState state)
		{
			switch (state)
			{
				case OperationalState.TunnelConnecting:
					return VpnConnectionState.Connecting;
				case OperationalState.TunnelConnected:
					return VpnConnectionState.Connected;
				case OperationalState.TunnelDisconnected:
					return VpnConnectionState.Disconnected;
				case OperationalState.Error:
					return VpnConnectionState.Error;
				default:
					// Any other operational state shows as Idle.
					return VpnConnectionState.Idle;
			}
		}
	}
}
