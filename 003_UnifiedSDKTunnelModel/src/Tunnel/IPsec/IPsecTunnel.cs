/*
 * Drives an IKEv2 VPN tunnel through Windows Remote Access (RAS). StartVpn validates the
 * credentials, takes the first server, builds a phonebook entry under the temp folder, hangs up
 * any leftover connection with the same entry name, and then dials with a 60-second limit tied to
 * the caller's token. Dialing opens UDP 500 and 4500 in the kill switch and starts the needed
 * Windows services. It also turns kill switch and leak protection off until RAS settles, then
 * turns them back on. Once connected, the connection handle is shared by a RAS disconnection
 * notification, a self-rearming one-second timer and the dialer's error event. All three funnel
 * into StopVpn, which hangs up, reports state and removes the phonebook entry.
 */
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;
using Connection = UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Connection;
using ConnectionHandle = UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.ConnectionHandle;
using Entry = UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Entry;
using EntryCatalog = UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.EntryCatalog;
using WaitCallbackHandler = UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.WaitCallbackHandler;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec;

/// <summary>
/// A null connectionHandle means "not connected yet"; StopVpn, UpdateState and OnUpdateTunnelState
/// all branch on it.
/// </summary>
internal sealed class IPsecTunnel : TunnelBase
{
	/// <summary>
	/// Device name handed to EntryCatalog.CreateVpnEntry when the phonebook entry is built.
	/// </summary>
	private const string DeviceName = "(IKEv2)";
	private const string RasManServiceName = "RasMan";
	private const string IkeExtServiceName = "IKEEXT";
	private const string AdapterServiceName = "RasAgileVpn";
	private const int PORT = 500;
	/// <summary>
	/// Message attached to the Error state that OnUpdateTunnelState reports when the tunnel is
	/// running but no longer counts as connecting.
	/// </summary>
	private const string IPsecErrorExitMsg = "IPsec connection unexpectedly stopped";

	private readonly Firewall.Firewall firewall;
	private readonly ILogger<IPsecTunnel> logger;
	private readonly SdkConfiguration config;
	private readonly RasDialer rasDialer;
	private bool disposedValue;
	/// <summary>
	/// Grace period during which a TunnelConnecting state counts as still connecting even though
	/// RAS lists no connection yet.
	/// </summary>
	private static readonly TimeSpan ConnectingTimeout = TimeSpan.FromSeconds(5);
	/// <summary>
	/// Upper bound on the whole dial; StartVpnInternal arms a CancellationTokenSource with it.
	/// </summary>
	private readonly TimeSpan startVpnTimeout = TimeSpan.FromSeconds(60);
	private readonly IPsecSession sessionInfo = new();
	private Timer? updateStateTimer;
	private EntryCatalog? entryCatalog;
	private Entry? entry;
	/// <summary>
	/// Assigned in Connect as soon as dialing returns a handle, before the adapter is checked, so
	/// StopVpn can still hang it up.
	/// </summary>
	private ConnectionHandle? connectionHandle;
	private WaitCallbackHandler? disconnectedHandler;
	private string? adapterName;
	/// <summary>
	/// Taken from the adapter found in Connect; used for the TunnelConnected state and for the
	/// adapter traffic fallback in UpdateState.
	/// </summary>
	private NetworkInterfaceIndex virtualAdapterIndex = NetworkInterfaceIndex.Unknown;
	private ProvidedServer? connectedServer;

	public IPsecTunnel(Firewall.Firewall firewall, SdkConfiguration config, ILogger<IPsecTunnel> logger)
	{
		this.firewall = firewall;
		this.logger = logger;
		this.config = config;
		// Event handlers are attached to the dialer per dial in ConnectInternal and removed in
		// StopVpn and Dispose.
		rasDialer = new RasDialer();

		// Initialize updateStateTimer but do not start it.
		// It will be started after the tunnel is connected.
		updateStateTimer = new Timer(UpdateState, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
	}

	// It is not clear why IPsec products do not have a process and service,
	// therefore we define dummy values.
	public override string? ProcessPath => null;
	/// <summary>
	/// Service names in start order; EnsureRequiredServicesRunning walks this sequence before each
	/// dial.
	/// </summary>
	internal static IEnumerable<string> RequiredServiceNames()
	{
		yield return RasManServiceName;
		yield return IkeExtServiceName;
		yield return AdapterServiceName;
	}
	public override string? AdapterName => adapterName;
	public override string? VpnServiceName => null;
	public override string? GetConnectionLog() => null;
	public override ISessionInfo GetSessionInfo() => sessionInfo;
	public override ProvidedServer? GetConnectedServerInfo() => connectedServer;

	/// <summary>
	/// Returns an ordinary IPv4 TCP socket with no extra binding, and releasing it just disposes
	/// it.
	/// </summary>
	public override Socket CreateProtectedSocket() => new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
	public override void ReleaseProtectedSocket(Socket socket) => socket.Dispose();

	public override async Task StartVpn(IStartTunnelParameters config, CancellationToken token)
	{
		// Only parameter objects implementing IStartIPsecTunnelParameters are accepted; anything
		// else fails before any state is reported.
		var parameters = config as IStartIPsecTunnelParameters ?? throw new ArgumentException("Tunnel parameters must implement 'IStartIPsecTunnelParameters interface.'", nameof(config));

		try
		{
			// Clears any previously reported error before announcing the new connecting attempt.
			InvokeErrorOccurred(OperationalError.None, null);
			InvokeStateChanged(OperationalState.TunnelConnecting, (int)NetworkInterfaceIndex.Unknown);

			logger.LogDebug("[StartVpn] Starting tunnel");

			ValidateParameters(parameters);
			token.ThrowIfCancellationRequested();

			connectedServer = GetServer(parameters);
			token.ThrowIfCancellationRequested();

			// An empty adapter name in the parameters falls back to the configured one; this name
			// also becomes the RAS entry name.
			adapterName = string.IsNullOrEmpty(parameters.AdapterName) ? this.config.IPsecAdapterName : parameters.AdapterName;

			entryCatalog = CreateEntryCatalog(adapterName);
			logger.LogDebug("[StartVpn] Created entry catalog");

			// Disconnect any existing VPN connection
			await HangUpRasConnection(adapterName).ConfigureAwait(false);

			var userName = parameters.Credentials.UserName;
			var password = parameters.Credentials.UserPassword;
			// RelativeOrAbsolute lets a bare host name or IP without a scheme parse instead of
			// throwing.
			var address = new Uri(connectedServer.Address!, UriKind.RelativeOrAbsolute);

			token.ThrowIfCancellationRequested();
			await StartVpnInternal(entryCatalog, address, userName, password, token).ConfigureAwait(false);
		}
		catch (OperationCanceledException) when (token.IsCancellationRequested)
		{
			throw;
		}
		catch (TunnelException e)
		{
			// If the caller cancelled meanwhile, this throws OperationCanceledException instead of
			// reporting the error.
			token.ThrowIfCancellationRequested();
			logger.LogError(e, "[StartVpn] failed");
			InvokeErrorOccurred(e.Error, e.Message);
			throw;
		}
		catch (Exception e)
		{
			token.ThrowIfCancellationRequested();
			entry = null;
			entryCatalog?.RemoveEntry();
			logger.LogError(e, "[StartVpn] failed");
			InvokeErrorOccurred(OperationalError.Connect, e.Message);
			throw;
		}
	}

	public override Task StopVpn() => StopVpn(OperationalError.None, null);

	public override async Task StopVpn(OperationalError error, string? errorMessage)
	{
		logger.LogDebug($"[StopVpn] called with error {error} and message '{errorMessage}'.");

		// Stop traffic monitoring
		var timerCopy = updateStateTimer;
		// Copied to a local so the null check and disposal act on the same instance.
		if (timerCopy != null)
		{
			try
			{
				timerCopy.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
				timerCopy.Dispose();
			}
			catch { }

			updateStateTimer = null;
		}
		// Remove firewall rules
		firewall.KillswitchModule.RemovePortPermit(500, ProtocolType.Udp);
		firewall.KillswitchModule.RemovePortPermit(4500, ProtocolType.Udp);

		if (connectionHandle == null)
		{
			// IPsec is starting, but the tunnel is not connected yet
			return;
		}


		// Disposing the notification first keeps the disconnection caused by the hang-up below
		// from re-entering StopVpn through Disconnected.
		if (disconnectedHandler != null)
		{
			disconnectedHandler.Dispose();
			disconnectedHandler = null;
		}

		// The handle may already be gone from RAS if the link dropped by itself.
		var ras = ConnectionCatalog.TryFindConnection(connectionHandle);
		if (ras != null)
		{
			try
			{
				await ras.HangUp().ConfigureAwait(false);
				if (error == OperationalError.None)
				{
					InvokeStateChanged(OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown);

					logger.LogDebug("[StopVpn] Tunnel disconnected");
				}
				else
				{
					InvokeErrorOccurred(error, errorMessage);
					InvokeStateChanged(OperationalState.Error, (int)NetworkInterfaceIndex.Unknown, error, errorMessage);

					logger.LogError($"[StopVpn] Tunnel disconnected with error: {error}");
				}
			}
			catch (Exception e)
			{
				// On a failed hang-up, handle, entry and dialer subscriptions are left as they
				// are, because the method exits here.
				throw new TunnelException(OperationalError.StopVpnFailed, e.Message, Protocol.IPsec, GetConnectionLog());
			}
		}
		else
		{
			// RAS no longer lists the connection, so no hang-up is attempted and the given error
			// is reported as Error state.
			InvokeErrorOccurred(error, errorMessage);
			InvokeStateChanged(OperationalState.Error, (int)NetworkInterfaceIndex.Unknown, error, errorMessage);

			logger.LogError($"[StopVpn] Tunnel disconnected with error: {error}");
		}

		connectionHandle = null;
		entry = null;

		// We need to manually release the entry because the garbage collector will do it too late,
		// hence the block OpenVPN will not able to create a file (it creates files with the same names, FileAccessException is thrown)
		entryCatalog?.RemoveEntry();

		// Detaches the handlers that ConnectInternal attached for this dial.
		rasDialer.Error -= HandleRasDialerError;
		rasDialer.StateChanged -= HandleDialStateChanged;
	}

	/// <summary>
	/// Runs rasdial with the adapter (entry) name and /disconnect, waits for it to exit, then runs
	/// StopVpn synchronously with StoppedAfterStart; any failure is only logged.
	/// </summary>
	public override void ForceStop()
	{
		try
		{
			var info = new ProcessStartInfo("rasdial")
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				ArgumentList = { AdapterName ?? string.Empty, "/disconnect" }
			};
			using (var process = Process.Start(info))
			{
				process?.WaitForExit();

				StopVpn(OperationalError.StoppedAfterStart, $"Force stop").GetAwaiter().GetResult();
			}
		}
		catch (Exception e)
		{
			logger.LogError(e, "[ForceStop] failed for IPsec");
		}
	}

	/// <summary>
	/// The system persists all RAS connections in the process table.
	/// After host/process crashes, import connection handles from the persisted table and hang up RAS connections.
	/// </summary>
	internal static async Task HangUpRasConnection(string name)
	{
		// Only the first active connection whose entry name matches is hung up.
		var ras = ConnectionCatalog.EnumerateActiveConnections().FirstOrDefault(p => p.EntryName == name);
		if (ras != null)
		{
			await ras.HangUp().ConfigureAwait(false);
		}
	}

	protected override void Dispose(bool disposing)
	{
		// The base class is disposed first, on every call, before the disposedValue guard.
		base.Dispose(disposing);
		if (!disposedValue)
		{
			if (disposing)
			{
				try
				{
					// StopVpn errors are only logged so that the timer, notification and dialer
					// below are still released.
					StopVpn().GetAwaiter().GetResult();
				}
				catch (Exception e)
				{
					logger.LogError(e, "[StopVpn] failed");
				}
				var timerCopy = updateStateTimer;
				if (timerCopy != null)
				{
					try
					{
						timerCopy.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
						timerCopy.Dispose();
					}
					catch { }

					updateStateTimer = null;
				}
				if (disconnectedHandler != null)
				{
					disconnectedHandler.Dispose();
					disconnectedHandler = null;
				}

				rasDialer.Error -= HandleRasDialerError;
				rasDialer.StateChanged -= HandleDialStateChanged;
				rasDialer.Dispose();
			}

			disposedValue = true;
		}
	}

	/// <summary>
	/// Connecting is true when a TunnelConnecting state is younger than 5 seconds or RAS still
	/// lists the handle. For example, 7 seconds in TunnelConnecting with no handle gives false, so
	/// a running tunnel reports Error with DisconnectedBeforeConnected.
	/// </summary>
	protected override StateChangedEventArgs OnUpdateTunnelState()
	{
		var state = GetLastTunnelState();
		var connecting = LastState?.State == OperationalState.TunnelConnecting && LastStateChanged.Elapsed < ConnectingTimeout
						 || connectionHandle is not null && ConnectionCatalog.TryFindConnection(connectionHandle) is not null;
		if (IsRunning && !connecting)
		{
			// The error depends on how far the tunnel got: a failure while still connecting is
			// reported as DisconnectedBeforeConnected, and losing an established tunnel is reported as
			// TunnelBroken.
			state = new StateChangedEventArgs(OperationalState.Error, (int)NetworkInterfaceIndex.Unknown, TunnelState == OperationalState.TunnelConnecting ? OperationalError.DisconnectedBeforeConnected : OperationalError.TunnelBroken, IPsecErrorExitMsg);
		}

		return state;
	}

	/// <summary>
	/// Checks run in order and the first failure throws InvalidConfiguration; an empty Servers
	/// collection is rejected here so GetServer can call First safely.
	/// </summary>
	private static void ValidateParameters(IStartIPsecTunnelParameters parameters)
	{
		if (string.IsNullOrEmpty(parameters.Credentials.UserName))
		{
			throw new TunnelException(OperationalError.InvalidConfiguration, $"{nameof(parameters.Credentials.UserName)} is null or empty.", Protocol.IPsec);
		}

		if (string.IsNullOrEmpty(parameters.Credentials.UserPassword))
		{
			throw new TunnelException(OperationalError.InvalidConfiguration, $"{nameof(parameters.Credentials.UserPassword)} is null or empty.", Protocol.IPsec);
		}

		if (parameters.Credentials.Servers == null)
		{
			throw new TunnelException(OperationalError.InvalidConfiguration, $"{nameof(parameters.Credentials.Servers)} is null.", Protocol.IPsec);
		}

		if (parameters.Credentials.Servers!.Count == 0)
		{
			throw new TunnelException(OperationalError.InvalidConfiguration, $"{nameof(parameters.Credentials.Servers)} is empty.", Protocol.IPsec);
		}
	}

	private static EntryCatalog CreateEntryCatalog(string productPrimaryCanonicalName)
	{
		// Well, let us put all together
		var phoneBookPath = Path.Combine(Path.GetTempPath(), productPrimaryCanonicalName, "rasphone.pbk");
		return new EntryCatalog(productPrimaryCanonicalName, phoneBookPath);
	}

	/// <summary>
	/// Only the first server is used; the rest of the list is ignored, and an empty address fails
	/// as InvalidConfiguration.
	/// </summary>
	private ProvidedServer GetServer(IStartIPsecTunnelParameters parameters)
	{
		// Get first server
		var server = parameters.Credentials.Servers!.First();
		if (string.IsNullOrEmpty(server.Address))
		{
			throw new TunnelException(OperationalError.InvalidConfiguration, $"Server '{server.Name}' has null or empty address.", Protocol.IPsec);
		}

		return server;
	}

	private async Task StartVpnInternal(EntryCatalog catalog, Uri address, string userName, string password, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();

		// Stored in the field because Connect dials with it and StopVpn clears it.
		entry = catalog.CreateVpnEntry(DeviceName, address, true);
		logger.LogDebug("[StartVpn] Created VPN entry");
		token.ThrowIfCancellationRequested();

		// Firewall configuration
		firewall.KillswitchModule.PermitPort(500, ProtocolType.Udp);
		firewall.KillswitchModule.PermitPort(4500, ProtocolType.Udp);

		EnsureRequiredServicesRunning();
		token.ThrowIfCancellationRequested();

		var cts = new CancellationTokenSource();

		try
		{
			// The timeout source also cancels when the caller's token does, so Connect sees one
			// token for both cases.
			cts.CancelAfter(startVpnTimeout);
			using var registration = token.Register(cts.Cancel);

			var (connection, networkInterfaceIndex) = await Connect(userName, password, cts, token).ConfigureAwait(false);

			// RasConnectionNotification subscription
			disconnectedHandler = SubscribeToDisconnectedAsync(connection.Handle);

			virtualAdapterIndex = networkInterfaceIndex ?? NetworkInterfaceIndex.Unknown;

			logger.LogDebug("[StartVpn] Tunnel connected");
			InvokeStateChanged(OperationalState.TunnelConnected, (int)virtualAdapterIndex);

			sessionInfo.SessionId = connection.CorrelationId;
			sessionInfo.Endpoint = connection.RemoteEndPoint;
			// Reported port is fixed at 500 regardless of the port actually negotiated.
			sessionInfo.Port = 500;

			updateStateTimer ??= new Timer(UpdateState, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			// One-shot, first tick after one second; UpdateState re-arms it after every run.
			updateStateTimer.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
		}
		finally
		{
			cts?.Dispose();
		}
	}

	private async Task<(Connection, NetworkInterfaceIndex?)> Connect(string userName, string password, CancellationTokenSource cts, CancellationToken token)
	{
		// Disable the kill switch temporarily because the watchdog terminates the tunnel if it
		// detects that the ipsec interface has unexpectedly disappeared.
		//
		// The kill switch obstructs route creation while IPsec tries to establish a connection,
		// causing a "WAN Miniport could not be connected because a hardware failure (such as a
		// problem with a network card or VPN hardware device) was detected" error.
		//
		// In our case, it's essential to re-enable the kill switch, if possible.
		if (firewall.KillswitchModule.IsEnabled)
		{
			firewall.KillswitchModule.Disable();
			// IsRequired marks the module for re-enabling in the finally block below, whatever the
			// dial outcome.
			firewall.KillswitchModule.IsRequired = true;
		}

		if (firewall.PreventIPLeakModule.IsEnabled)
		{
			firewall.PreventIPLeakModule.Disable();
			firewall.PreventIPLeakModule.IsRequired = true;
		}

		token.ThrowIfCancellationRequested();

		ConnectionHandle connectionHandle;
		Connection? connection;
		NetworkInterfaceIndex? networkInterfaceIndex;
		try
		{
			// Writes the field as well as the local so a later StopVpn can find and hang up this
			// connection.
			connectionHandle = this.connectionHandle = await ConnectInternal(entry!, new NetworkCredential(userName, password), cts.Token).ConfigureAwait(false);
			connection = ConnectionCatalog.TryFindConnection(connectionHandle) ?? throw new TunnelException(OperationalError.StartVpnFailed, "Can not find connection in active connections list.", Protocol.IPsec, GetConnectionLog());
			// The adapter is found by matching its interface name to AdapterName, the same name
			// used for the RAS entry.
			networkInterfaceIndex = NetworkInterfaceCatalog.GetAllNetworkInterfaces().FirstOrDefault(p => p.Name == AdapterName)?.GetIndex();

			// A missing adapter, or a caller cancellation that arrived during the dial, tears the
			// connection down and fails the start.
			if (!networkInterfaceIndex.HasValue || token.IsCancellationRequested)
			{
				firewall.KillswitchModule.RemovePortPermit(500, ProtocolType.Udp);
				firewall.KillswitchModule.RemovePortPermit(4500, ProtocolType.Udp);

				try
				{
					// Hang-up errors are swallowed so the TunnelException below is the one that
					// surfaces.
					connection.HangUp().GetAwaiter().GetResult();
				}
				catch { }

				throw new TunnelException(OperationalError.StartVpnFailed, $"Can not find VPN adapter '{AdapterName}'.", Protocol.IPsec, GetConnectionLog());
			}
		}
		finally
		{
			// Restore blocking rules if closed automatically before
			if (firewall.KillswitchModule.IsRequired)
			{
				firewall.KillswitchModule.Enable();
			}

			if (firewall.PreventIPLeakModule.IsRequired)
			{
				firewall.PreventIPLeakModule.Enable();
			}
		}

		return (connection, networkInterfaceIndex);
	}

	private WaitCallbackHandler? SubscribeToDisconnectedAsync(ConnectionHandle connectionHandle)
	{
		// Disconnected event
		// Create the callback handler
		var waitCallbackHandler = new WaitCallbackHandler(Disconnected, null);

		try
		{
			// A non-zero return means RAS refused the registration; the handler is disposed and
			// null is returned instead of throwing.
			var ret = NativeMethods.RasConnectionNotification(connectionHandle, waitCallbackHandler.SafeWaitHandle, Model.Tunnel.IPsec.Ras.Interop.RasBindings.Enums.RASCN.Disconnection);
			if (ret != 0)
			{
				logger.LogError($"[StartVpnInternal] Cannot subscribe to Ras Disconnected event.");
				waitCallbackHandler.Dispose();
				waitCallbackHandler = null;
			}

			return waitCallbackHandler;
		}
		catch
		{
			waitCallbackHandler?.Dispose();
			throw;
		}
	}

	/// <summary>
	/// Runs as the wait callback when RAS signals the disconnection event, and blocks it until
	/// StopVpn finishes.
	/// </summary>
	private void Disconnected(object? state, bool timedOut)
	{
		// The VPN connection has been severed unexpectedly
		logger.LogError("IPsec tunnel sent Disconnected event.");

		StopVpn(OperationalError.DisconnectedAfterStart, "Tunnel unexpectedly disconnected.").GetAwaiter().GetResult();
	}

	/// <summary>
	/// Two waiters observe the same DialCompleted event: InternalDialAsync only waits for it to
	/// fire, while the completion source here turns it into the result. Connected yields the
	/// handle, Cancelled yields a cancelled task, and an error yields a faulted task.
	/// </summary>
	private async Task<ConnectionHandle> ConnectInternal(Entry entry, NetworkCredential credential, CancellationToken cancellationToken)
	{
		logger.LogDebug("Start dialing " + entry.ProfileName);

		var concludedTaskCompletionSource = new TaskCompletionSource<ConnectionHandle>(TaskCreationOptions.RunContinuationsAsynchronously);


		rasDialer.Error += HandleRasDialerError;

		// Process connection result
		EventHandler<DialCompletedEventArgs> dialCompletedHandler = (sender, e) =>
		{
			logger.LogDebug($"HandleRasDialerDialCompleted: Connected={e.Connected} Cancelled={e.Cancelled} TimedOut={e.TimedOut}");

			if (e.Connected)
			{
				concludedTaskCompletionSource.TrySetResult(e.Handle);
			}
			else if (e.Cancelled)
			{
				concludedTaskCompletionSource.TrySetCanceled(e.CancellationToken);
			}
			else
			{
				if (e.Error != null)
				{
					concludedTaskCompletionSource.TrySetException(e.Error);
				}
			}
		};
		// Subscribed before dialing starts so a fast completion is not missed; removed in the
		// finally block.
		rasDialer.DialCompleted += new EventHandler<DialCompletedEventArgs>(dialCompletedHandler);

		rasDialer.StateChanged += HandleDialStateChanged;

		try
		{
			await InternalDialAsync(entry, credential, cancellationToken).ConfigureAwait(false);
			return await concludedTaskCompletionSource.Task.ConfigureAwait(false);
		}
		finally
		{
			rasDialer.DialCompleted -= dialCompletedHandler;
		}
	}

	private async Task<ConnectionHandle> InternalDialAsync(Entry entry, NetworkCredential credential, CancellationToken token)
	{
		var dialCompletedTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

		// Cancelling the token, from the timeout or the caller, asks the dialer to abort, which
		// surfaces as a Cancelled completion.
		var registration = token.Register(rasDialer.CancelDial);

		try
		{
			void DialCompletedHandler(object? sender, DialCompletedEventArgs args) => dialCompletedTcs.TrySetResult(true);

			rasDialer.DialCompleted += DialCompletedHandler;

			// The handle returned here is discarded by ConnectInternal, which returns the handle
			// carried by DialCompleted instead.
			var localConnectionHandle = rasDialer.StartDial(entry, credential);
			await dialCompletedTcs.Task.ConfigureAwait(false);

			rasDialer.DialCompleted -= DialCompletedHandler;

			return localConnectionHandle;
		}
		finally
		{
			registration.Dispose();
		}
	}

	private void HandleRasDialerError(object? sender, ValueEventArgs<Exception> e)
	{
		logger.LogError(e.Value, nameof(HandleRasDialerError));

		// Any dialer error ends the tunnel through StopVpn with DisconnectedAfterStart, blocking
		// the event thread until it completes.
		StopVpn(OperationalError.DisconnectedAfterStart, e.Value.Message).GetAwaiter().GetResult();
	}

	private void HandleDialStateChanged(object? sender, RasDialStateEventArgs e)
	{
		logger.LogDebug($"{nameof(HandleDialStateChanged)}: {e.State}");
	}

	private void UpdateState(object? state)
	{
		// state can be present if UpdateState was called by timer

		if (connectionHandle == null)
		{
			return;
		}

		var ras = ConnectionCatalog.TryFindConnection(connectionHandle);

		// Ras disconnects automatically
		if (ras == null)
		{
			StopVpn(OperationalError.DisconnectedAfterStart, "Tunnel unexpectedly closed.").GetAwaiter().GetResult();
			return;
		}

		try
		{
			try
			{
				// Ras connection is present, try to update traffic
				InvokeTrafficChanged(ras.GetConnectionStatistics());
			}
			catch (Exception e)
			{
				// RAS traffic data is not always present, failover to adapter one
				logger.LogError(e, "Cannot take Ras traffic counters. Trying to read them from network adapter.");
				// Uses the index captured at connect; if it is Unknown, this lookup may fail and
				// lands in the outer catch.
				var (rx, tx) = NetworkInterfaceCatalog.GetTrafficStatistic((int)virtualAdapterIndex);
				var counters = new TrafficCounters { Rx = rx, Tx = tx };
				InvokeTrafficChanged(counters);
			}
		}
		catch (Exception e)
		{
			logger.LogError(e, $"Cannot take traffic statistic from adapter.");
		}
		finally
		{
			// Re-arming in finally keeps polling alive after counter failures; the empty catch
			// covers a timer disposed by a concurrent StopVpn.
			try
			{
				// Schedule update
				updateStateTimer?.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
			}
			catch { }
		}
	}

	/// <summary>
	/// Starts each service from RequiredServiceNames in order, before dialing, because RAS cannot
	/// dial an IKEv2 entry without them.
	/// </summary>
	private void EnsureRequiredServicesRunning()
	{
		// Ensure Remote Access Connection Manager, IKE and AuthIP IPsec Keying Modules and Agile VPN Rasman Management services is running
		foreach (var serviceName in IPsecTunnel.RequiredServiceNames())
		{
			Service.EnsureServiceStarted(serviceName, logger);
		}
	}
}
