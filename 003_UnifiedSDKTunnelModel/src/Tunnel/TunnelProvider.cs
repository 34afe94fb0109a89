/*
 * Runs one VPN tunnel at a time and reports its lifecycle to the host through NotificationProxy.
 * StartTunnelAsync holds tunnelSemaphore while it picks a tunnel type for the protocol, opens
 * firewall exceptions for the servers, starts the process and waits up to 60 seconds for Connected
 * through temporary handlers. Once it is connected, permanent handlers route tunnel events into
 * TunnelStateChanged and TunnelErrorOccurred, which drive firewall updates, crash storage, a
 * one-second health timer and primary-adapter watching. StopTunnelInternalAsync takes the same
 * semaphore, stops and disposes the tunnel, and synthesizes a final state if none arrived.
 * currentConnectionAttemptId links each attempt to ConnectionTrackingService; whichever path ends
 * the attempt first clears the id, so it is ended only once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec;
using UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn;
using UnifiedSDK.Tunnel.Model.Tunnel.Tracking;
using UnifiedSDK.Tunnel.Model.Tunnel.Wireguard;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common.Networking.Ping;
using UnifiedSDK.Tunnel.Model.Reporting.Model;
using UnifiedSDK.Core.RPC.Events;
using Socket = System.Net.Sockets.Socket;
using RuleAction = UnifiedSDK.Tunnel.Model.Common.RuleAction;
using System.Net;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using Backend.UserApi.Misc;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Core.Model;
using Backend.UserApi.Model.Network;
using PingReply = UnifiedSDK.Tunnel.Model.Common.Networking.Ping.PingReply;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Singleton class (SDK provides the single class instance) that provides multiple vendor-specific VPN tunnels (such as OpenVPN, WireGuard).
    /// Starts, stops, monitors the tunnel. Exposes a unified API for Core process.
    /// </summary>
    internal sealed class TunnelProvider : ITunnelProvider, IDisposable
    {
        /// <summary>
        /// TunnelTrafficChanged turns the kill switch on once Rx + Tx exceeds this byte count and
        /// the kill switch is required. For example, Rx 600 plus Tx 500 gives 1100, which is above
        /// 1000 and enables it.
        /// </summary>
        private const int KILLSWITCHDELAYBYTES = 1000;
        /// <summary>
        /// Milliseconds between cancellation of the start token and the forced stop of the tunnel
        /// process in ForceStopTunnelProcess. The delay is armed by the registration made in
        /// StartTunnelAsync.
        /// </summary>
        private const int ForceStopTimeout = 30000;
        /// <summary>
        /// Milliseconds that errorOccurredDelayTimer holds back a TunnelBroken or TrafficLeak error
        /// before ProcessErrorOccurred reports it.
        /// </summary>
        private const int TrafficLeakErrorDelay = 10000;
        private const string ErrorMessageStartVpnFailed = "Failed to start VPN";
        /// <summary>
        /// Single slot shared by start and stop, so they never overlap. StartTunnelAsync polls it
        /// so it can react to cancellation, while StopTunnelInternalAsync blocks on it without a
        /// timeout.
        /// </summary>
        private readonly SemaphoreSlim tunnelSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Period of checkTunnelTimer. The timer is armed one-shot and re-armed at the end of each
        /// check, so two checks never run at the same time.
        /// </summary>
        private readonly TimeSpan checkTunnelTimerInterval = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Measures the time since checking started or since the last successful ping.
        /// CheckTunnelState compares it against 10 and 30 seconds.
        /// </summary>
        private readonly Stopwatch checkTunnelStopwatch = new Stopwatch();

        private readonly CrashStorage crashStorage;
        private readonly IDnsResolver dnsResolver;
        private readonly ILogger<TunnelProvider> logger;
        /// <summary>
        /// The three timers below are created disarmed in the constructor and are armed only by
        /// Change calls.
        /// </summary>
        private readonly Timer adapterChangedTimer;
        private readonly Timer forceStopTunnelProcessTimer;
        private readonly Timer errorOccurredDelayTimer;
        private readonly BackendProvider backendProvider;
        private readonly ConnectionTrackingService connectionTrackingService;
        /// <summary>
        /// Milliseconds StartTunnelAsync waits for the Connected state after StartVpn returns
        /// before it treats the attempt as timed out.
        /// </summary>
        private readonly int connectionTimeOut = 60 * 1000; // 60 sec 
        /// <summary>
        /// Delay after NetworkAddressChanged sees a different primary interface before
        /// CheckPrimaryAdapterChange compares again. It leaves time for an adapter switch to
        /// settle.
        /// </summary>
        private readonly TimeSpan adapterRestoreTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// A tunnel that exits, disconnects or errors within this time after Connected is treated
        /// as an unexpected quick failure. tunnelStopwatch measures that time.
        /// </summary>
        private readonly TimeSpan quickDisconnectTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// CheckInternetConnectionBeforeConnectToVpn skips its pings when the backend succeeded
        /// within this window. For example, a success 12 s ago skips them, while one 20 s ago does
        /// not.
        /// </summary>
        private readonly TimeSpan lastSuccessfulBackendOperationThreshold = TimeSpan.FromSeconds(15);
        /// <summary>
        /// False for the whole of StartTunnelAsync. TunnelExited and TunnelErrorOccurred end
        /// tracking only while it is true, so failures during a start are tracked by
        /// TrackEndOfConnectionAttempt instead.
        /// </summary>
        private bool isConnectionAttemptAvailable = true;
        internal NetworkInterfaceIndex PrimaryNetworkInterface { get; private set; } = NetworkInterfaceIndex.Unknown;
        internal NetworkInterfaceIndex TunnelNetworkInterface { get; private set; } = NetworkInterfaceIndex.Unknown;
        /// <summary>
        /// Started on Connected and set to null on every stop path. When it is null, the
        /// quick-failure checks in TunnelExited, TunnelErrorOccurred and TunnelStateChanged do not
        /// apply.
        /// </summary>
        private Stopwatch? tunnelStopwatch;
        private bool disposedValue;
        private ITunnel? tunnel;
        private Protocol protocol;
        private Timer? checkTunnelTimer;
        /// <summary>
        /// The last handled error. TunnelErrorOccurred uses it to drop repeats, and
        /// ProcessErrorOccurred reports it, which may happen up to 10 seconds after it was stored.
        /// </summary>
        private ErrorOccurredEventArgs? lastError;
        /// <summary>
        /// Last state seen by TunnelStateChanged. A repeated state is ignored there, and
        /// GetTunnelState uses it when no tunnel is present.
        /// </summary>
        private OperationalState lastState = OperationalState.TunnelDisconnected;
        /// <summary>
        /// Id of the attempt being tracked. It is set per start and cleared as soon as an
        /// EndOperation call uses it, so later handlers cannot end the same attempt a second time.
        /// </summary>
        private Guid? currentConnectionAttemptId;

        public event EventHandler? ConnectionAttemptAvailable;

        internal event ValueEventHandler<ITunnel?>? TunnelCreated;
        internal event ValueEventHandler<ITunnel?>? TunnelDisposing;

        public bool IsConnectionAttemptAvailable
        {
            get => isConnectionAttemptAvailable;

            // The event fires on every assignment of true, even when the value was already true.
            // Assigning false raises nothing.
            private set
            {
                isConnectionAttemptAvailable = value;
                if (value)
                {
                    ConnectionAttemptAvailable?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int PrimaryNetworkInterfaceIndex => PrimaryNetworkInterface.Index;

        public int TunnelNetworkInterfaceIndex => TunnelNetworkInterface.Index;

        public string? ProcessPath => Tunnel?.ProcessPath;

        internal bool RouteViaVpnEnabled { get; private set; }

        internal TunnelNotificationProxy NotificationProxy { get; }

        /// <summary>
        /// Assigning a tunnel raises TunnelCreated. Assigning null raises TunnelDisposing with the
        /// previous tunnel, if there was one, and only then clears the field.
        /// </summary>
        internal ITunnel? Tunnel
        {
            get => tunnel;

            private set
            {
                if (value != null)
                {
                    tunnel = value;
                    this.TunnelCreated?.Invoke(this, new ValueEventArgs<ITunnel>(value));
                }
                else
                {
                    if (tunnel != null)
                    {
                        this.TunnelDisposing?.Invoke(this, new ValueEventArgs<ITunnel>(tunnel));
                    }

                    tunnel = value;
                }
            }
        }

        internal Firewall.Firewall Firewall { get; private set; }

        /// <summary>
        /// Reads the primary interface once and creates all timers disarmed. The KillSwitchChanged
        /// subscription made here is removed in Dispose.
        /// </summary>
        public TunnelProvider(TunnelNotificationProxy proxy, BackendProvider backendProvider, ConnectionTrackingService connectionTrackingService, Firewall.Firewall firewall, CrashStorage crashStorage, IDnsResolver dnsResolver, ILogger<TunnelProvider> logger)
        {
            this.crashStorage = crashStorage;
            this.dnsResolver = dnsResolver;
            this.logger = logger;
            NotificationProxy = proxy;
            this.Firewall = firewall;
            this.backendProvider = backendProvider;
            this.connectionTrackingService = connectionTrackingService;
            NetworkInterfaceCatalog.TryGetPrimaryNetworkInterfaceIndex(NetworkInterfaceIndex.Unknown, out NetworkInterfaceIndex primaryNetworkInterface);
            PrimaryNetworkInterface = primaryNetworkInterface;
            adapterChangedTimer = new Timer(AdapterChangedTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
            forceStopTunnelProcessTimer = new Timer(ForceStopTunnelProcess, null, Timeout.Infinite, Timeout.Infinite);
            errorOccurredDelayTimer = new Timer(ProcessErrorOccurred, null, Timeout.Infinite, Timeout.Infinite);
            this.Firewall.KillSwitchChanged += KillSwitchChanged;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the stored error, so the next real error is not taken as a repeat. The
        /// TunnelStateChanged call has an effect only if the last state was not already
        /// Disconnected, because of its repeat check.
        /// </summary>
        public void ResetState()
        {
            lastError = new ErrorOccurredEventArgs(OperationalError.None, null);
            this.NotificationProxy.ResetError();
            this.NotificationProxy.SetState(this, OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown, null);
            this.TunnelStateChanged(this, new StateChangedEventArgs(OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown, default(OperationalError), default(string)));
        }

        /// <summary>
        /// Blocks the calling thread until the asynchronous start completes and rethrows its
        /// exception.
        /// </summary>
        public ISessionInfo StartTunnel(IStartTunnelParameters parameters, CancellationToken token)
        {
            return StartTunnelAsync(parameters, token).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Every failure path ends tracking with ConnectionStart, reports the error through
        /// TunnelErrorOccurred and throws. The finally block disposes the tunnel whenever the proxy
        /// holds an error, and it reopens connection attempts.
        /// </summary>
        public async Task<ISessionInfo> StartTunnelAsync(IStartTunnelParameters parameters, CancellationToken token)
        {
            Check.NotNull(parameters, nameof(parameters));

            bool semaphoreAcquired = false;
            try
            {
                ResetState();

                // Assigning false raises no event. The finally block sets it back to true, which
                // raises ConnectionAttemptAvailable.
                IsConnectionAttemptAvailable = false;
                forceStopTunnelProcessTimer.Change(Timeout.Infinite, Timeout.Infinite);
                // If the caller cancels, the tunnel process is force-stopped 30 s later unless a
                // new start disarms this timer first, as the line above does.
                token.Register(() => forceStopTunnelProcessTimer.Change(ForceStopTimeout, Timeout.Infinite));

                this.currentConnectionAttemptId = Guid.NewGuid();
                this.connectionTrackingService.BeginOperation(this.currentConnectionAttemptId.Value);

                SdkEnvironment.CheckProtocolSupportedForOs(parameters.Protocol);

                // When the connectivity check finds no internet connection, its exception is
                // mapped to NoInternetConnection by the NetworkInterfaceException handler below.
                CheckInternetConnectionBeforeConnectToVpn();

                NetworkInterfaceCatalog.TryGetPrimaryNetworkInterfaceIndex(TunnelNetworkInterface, out NetworkInterfaceIndex primaryNetworkInterface);
                PrimaryNetworkInterface = primaryNetworkInterface;

                // Polls in 200 ms steps instead of passing the token, so cancellation is checked
                // between waits while another start or stop holds the slot.
                while (!tunnelSemaphore.Wait(200, CancellationToken.None))
                {
                    token.ThrowIfCancellationRequested();
                }

                // Recorded so the finally block releases the semaphore only when this call
                // actually acquired it, for example not when cancellation struck during the wait.
                semaphoreAcquired = true;
                parameters.Validate();
                // DNS monitoring is switched off before a new tunnel is created.
                if (this.Firewall.DnsMonitorModule.IsDnsMonitorEnabled)
                {
                    this.Firewall.DnsMonitorModule.Disable();
                }

                token.ThrowIfCancellationRequested();

                RouteViaVpnEnabled = parameters.RouteViaVpnEnabled;
                protocol = parameters.Protocol;
                // Goes through the Tunnel setter, which raises TunnelCreated.
                Tunnel = CreateTunnel(protocol);

                // Completed by the first Connected state, or failed by Disconnected or by an
                // error. Later attempts to complete it throw, which the empty catch blocks absorb.
                TaskCompletionSource<OperationalState> tcs = new TaskCompletionSource<OperationalState>();
                EventHandler<StateChangedEventArgs> stateChangeHandler = (sender, e) =>
                {
                    TunnelStateChanged(sender, e);
                    switch (e.State)
                    {
                        case OperationalState.TunnelConnected:
                            try
                            {
                                tcs.SetResult(e.State);
                                logger.LogDebug($"{e.State}");
                            }
                            catch
                            {
                            }

                            break;
                        // A Disconnected state seen before Connected fails the start as
                        // TunnelProcessStartFailed. Throwing and catching inside the handler gives
                        // the exception a stack trace before it is stored in tcs.
                        case OperationalState.TunnelDisconnected:
                            try
                            {
                                logger.LogDebug($"{e.State}");
                                throw new TunnelException(OperationalError.TunnelProcessStartFailed, "Tunnel is DISCONNECTED instead CONNECTED.", this.protocol, Tunnel.GetConnectionLog());
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    tcs.SetException(ex);
                                }
                                catch
                                {
                                }
                            }

                            break;
                    }
                };
                // Forwards every error to TunnelErrorOccurred first. Only a code other than None
                // fails the start.
                EventHandler<ErrorOccurredEventArgs> errorOccuredHandler = (sender, e) =>
                {
                    TunnelErrorOccurred(sender, e);

                    try
                    {
                        if (e.Error != OperationalError.None)
                        {
                            throw new TunnelException(e.Error, $"Error during connection. {e.Message}".TrimEnd(), this.protocol, Tunnel.GetConnectionLog());
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogDebug(ex, nameof(StartTunnelAsync));
                        try
                        {
                            tcs.SetException(ex);
                        }
                        catch
                        {
                        }
                    }
                };

                // The temporary handlers are attached before StartVpn, so no state change or error
                // raised during startup is missed.
                Tunnel.StateChanged += stateChangeHandler;
                Tunnel.ErrorOccurred += errorOccuredHandler;

                ISessionInfo session;
                ProvidedServer server;
                // Server addresses are permitted and the kill switch is enabled before the tunnel
                // starts, so the tunnel can still reach its servers once outside traffic is
                // blocked.
                ConfigureFirewallModules(parameters);
                try
                {
                    try
                    {
                        await Tunnel.StartVpn(parameters, token).ConfigureAwait(false);

                        // Returns false after 60000 ms without a result and throws
                        // OperationCanceledException if the token is cancelled. A faulted tcs
                        // surfaces as an AggregateException, which the last catch below handles as
                        // TunnelProcessStartFailed.
                        bool isTunnelConnected = tcs.Task.Wait(connectionTimeOut, token);

                        // The permanent handlers are attached before the temporary ones are
                        // removed, so no event falls into a gap. An event caught by both sets is
                        // absorbed by the repeat checks in TunnelStateChanged and
                        // TunnelErrorOccurred.
                        SubscribeTunnelEvents(Tunnel);
                        Tunnel.StateChanged -= stateChangeHandler;
                        Tunnel.ErrorOccurred -= errorOccuredHandler;

                        // On timeout the kill switch enabled for this start is turned off again,
                        // and the tunnel is stopped with ConnectionCanceled or ConnectionTimeout,
                        // depending on whether the caller cancelled.
                        if (!isTunnelConnected)
                        {
                            if (parameters.EnableKillSwitch)
                            {
                                this.Firewall.KillswitchModule.Disable();
                            }

                            if (token.IsCancellationRequested)
                            {
                                string message = $"Connection canceled";
                                await Tunnel.StopVpn(OperationalError.ConnectionCanceled, message).ConfigureAwait(false);
                                throw new TunnelException(OperationalError.ConnectionCanceled, message, protocol, Tunnel.GetConnectionLog());
                            }
                            else
                            {
                                string message = $"Connection canceled by timeout.";
                                await Tunnel.StopVpn(OperationalError.ConnectionTimeout, message).ConfigureAwait(false);
                                throw new TunnelException(OperationalError.ConnectionTimeout, message, protocol, Tunnel.GetConnectionLog());
                            }
                        }

                        // TunnelStateChanged records the adapter index from the Connected event.
                        // An Unknown index at this point fails the start.
                        if (TunnelNetworkInterface == NetworkInterfaceIndex.Unknown)
                        {
                            throw new TunnelException(OperationalError.InvalidTunnelNetworkIndefaceIndex, "Cannot indetify tunnel network interface index.", protocol, Tunnel.GetConnectionLog());
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        if (token.IsCancellationRequested)
                        {
                            string message = $"Connection canceled";
                            await Tunnel.StopVpn(OperationalError.ConnectionCanceled, message).ConfigureAwait(false);
                            throw new TunnelException(OperationalError.ConnectionCanceled, message, protocol, Tunnel.GetConnectionLog());
                        }
                        else
                        {
                            string message = $"Connection canceled by timeout.";
                            await Tunnel.StopVpn(OperationalError.ConnectionTimeout, message).ConfigureAwait(false);
                            throw new TunnelException(OperationalError.ConnectionTimeout, message, protocol, Tunnel.GetConnectionLog());
                        }
                    }
                }
                finally
                {
                    // Removing handlers already removed on the success path has no effect. This
                    // covers the exception paths.
                    Tunnel.StateChanged -= stateChangeHandler;
                    Tunnel.ErrorOccurred -= errorOccuredHandler;
                }

                this.Firewall.ThrottlingModule.RegisterTunnelProcess(this.Tunnel.ProcessPath);

                // The session and server info are read only after a confirmed connection and are
                // handed to tracking with the attempt id.
                session = Tunnel.GetSessionInfo();

                server = this.Tunnel.GetConnectedServerInfo();

                if (this.currentConnectionAttemptId.HasValue)
                {
                    this.connectionTrackingService.OperationInvoked(this.currentConnectionAttemptId.Value, this.protocol, session, server);
                }

                return session;
            }
            catch (InvalidStartVpnParametersException ex)
            {
                this.TrackEndOfConnectionAttempt(ex.Error, ex.Message, null);
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(ex.Error, ex.Message));
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            catch (WfpSessionException ex)
            {
                string errorMessage = ex.GetUnhandledExceptionErrorMessage(ErrorMessageStartVpnFailed);
                this.TrackEndOfConnectionAttempt(ex.Error, errorMessage, null);
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(ex.Error, errorMessage));
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            catch (PersonalBridgeException ex)
            {
                this.TrackEndOfConnectionAttempt(ex.Error, ex.Message, null);
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(ex.Error, ex.Message));
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            catch (TunnelException ex)
            {
                // Cancellation and timeout keep their own codes. Any other TunnelException is
                // reported and tracked as TunnelProcessStartFailed, but the exception rethrown to
                // the caller keeps its own error.
                bool trackError = ex.Error == OperationalError.ConnectionCanceled || ex.Error == OperationalError.ConnectionTimeout;
                if (trackError)
                {
                    this.TrackEndOfConnectionAttempt(ex.Error, ex.Message, ex.ConnectionLog);
                    TunnelErrorOccurred(this, new ErrorOccurredEventArgs(ex.Error, ex.Message));
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }

                const OperationalError error = OperationalError.TunnelProcessStartFailed;
                string errorMessage = ex.GetUnhandledExceptionErrorMessage(ErrorMessageStartVpnFailed);

                this.TrackEndOfConnectionAttempt(error, errorMessage, ex.ConnectionLog);
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(error, errorMessage));
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            catch (NetworkInterfaceException ex)
            {
                OperationalError error;
                string errorMessage;
                // Only the no-internet variant keeps a specific code. Any other interface problem
                // becomes TunnelProcessStartFailed with a generic message, and the original
                // exception becomes the inner exception of a new TunnelException.
                if (ex.Equals(NetworkInterfaceException.GetNoInternetConnectionException()))
                {
                    error = OperationalError.NoInternetConnection;
                    errorMessage = ex.Message;
                }
                else
                {
                    error = OperationalError.TunnelProcessStartFailed;
                    errorMessage = ex.GetUnhandledExceptionErrorMessage(ErrorMessageStartVpnFailed);
                }

                this.TrackEndOfConnectionAttempt(error, errorMessage, null);
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(error, errorMessage));
                throw new TunnelException(error, errorMessage, protocol, null, ex);
            }
            catch (PlatformNotSupportedException ex)
            {
                OperationalError error = OperationalError.PlatformNotSupported;
                string errorMessage = ex.Message;
                this.TrackEndOfConnectionAttempt(error, errorMessage, null);
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(error, errorMessage));

                throw new TunnelException(error, errorMessage, protocol, null, ex);
            }
            catch (Exception ex)
            {
                OperationalError error = OperationalError.TunnelProcessStartFailed;
                string errorMessage = ex.GetUnhandledExceptionErrorMessage(ErrorMessageStartVpnFailed);
                string? connectionLog = Tunnel?.GetConnectionLog();

                this.TrackEndOfConnectionAttempt(error, errorMessage, connectionLog);
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(error, errorMessage));
                throw new TunnelException(error, errorMessage, protocol, connectionLog, ex);
            }
            finally
            {
                // NotificationProxy.TunnelError decides whether the tunnel is kept. When it is
                // None, as on success, the tunnel stays alive. Otherwise its events are detached
                // and it is disposed and cleared.
                if (NotificationProxy.TunnelError != OperationalError.None &&
                    Tunnel != null)
                {
                    UnsubscribeTunnelEvents(Tunnel);
                    Tunnel.Dispose();
                    Tunnel = null;
                }

                // Runs on every exit path, so ConnectionAttemptAvailable fires after both success
                // and failure.
                IsConnectionAttemptAvailable = true;
                if (semaphoreAcquired)
                {
                    tunnelSemaphore.ReleaseSafely();
                }
            }
        }

        /// <summary>
        /// Blocks the caller until the stop completes, with no error code attached.
        /// </summary>
        public void StopTunnel(bool keepKillSwitchEnabled)
        {
            StopTunnelInternalAsync(keepKillSwitchEnabled).GetAwaiter().GetResult();
        }

        public async Task StopTunnelAsync(bool keepKillSwitchEnabled)
        {
            await StopTunnelInternalAsync(keepKillSwitchEnabled).ConfigureAwait(false);
        }

        /// <summary>
        /// Delegates to the current tunnel and returns null when none exists.
        /// </summary>
        public Socket? CreateProtectedSocket()
        {
            return this.Tunnel?.CreateProtectedSocket();
        }

        public void ReleaseProtectedSocket(Socket socket)
        {
            this.Tunnel?.ReleaseProtectedSocket(socket);
        }

        public ProvidedServer GetConnectedServerInfo()
        {
            return this.Tunnel?.GetConnectedServerInfo();
        }

        /// <summary>
        /// A live tunnel answers directly. Without one, the result depends on lastState, as the
        /// cases below show.
        /// </summary>
        public StateChangedEventArgs GetTunnelState()
        {
            StateChangedEventArgs? stateOrNull = Tunnel?.UpdateTunnelState();

            // No live state while the last known state was neither DISCONNECTED nor ERROR means
            // the tunnel vanished silently. That is reported as TunnelBroken.
            if (stateOrNull == null && lastState is not (OperationalState.TunnelDisconnected or OperationalState.Error))
            {
                NotificationProxy.SetError(this, OperationalError.TunnelBroken, "Tunnel unexpectedly stopped without notifications.");
                return new StateChangedEventArgs(OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown, OperationalError.TunnelBroken, "Tunnel unexpectedly stopped without notifications.");
            }

            // After a regular stop the result is Disconnected, or Error when the last state was
            // Error. For example, lastState Error with no tunnel returns Error with
            // OperationalError.None.
            if (stateOrNull == null)
            {
                OperationalState state = OperationalState.TunnelDisconnected;
                if (lastState == OperationalState.Error)
                {
                    state = lastState;
                }

                return new StateChangedEventArgs(state, (int)NetworkInterfaceIndex.Unknown, OperationalError.None, null);
            }

            return stateOrNull;
        }

        /// <summary>
        /// Copies the leak and local-network settings, permits every parsable server and proxy
        /// address through the kill switch, and enables the kill switch last. Unparsable addresses
        /// are skipped. IPv6 addresses are used only when SdkConfiguration.IPV6ENABLED is set.
        /// </summary>
        private void ConfigureFirewallModules(IStartTunnelParameters parameters)
        {
            this.Firewall.PreventIPLeakModule.IsRequired = parameters.EnablePreventIpLeak;
            this.Firewall.LocalNetworkFirewallModule.Action = parameters.BlockLocalNetworks ? RuleAction.Block : RuleAction.Permit;

            // IPv4 and IPv6 servers
            foreach (ProvidedServer server in parameters.Credentials.Servers)
            {
                if (!string.IsNullOrEmpty(server.IPv4) && IPAddress.TryParse(server.IPv4, out IPAddress? ipV4))
                {
                    this.Firewall.KillswitchModule.PermitAddress(ipV4);
                }

                if (SdkConfiguration.IPV6ENABLED && !string.IsNullOrEmpty(server.IPv6) && IPAddress.TryParse(server.IPv6, out IPAddress? ipV6))
                {
                    this.Firewall.KillswitchModule.PermitAddress(ipV6);
                }
            }

            // IPv4 and IPv6 ProxyServers
            foreach (ProxyServer proxyServer in parameters.Credentials.ProxyServers)
            {
                if (!string.IsNullOrEmpty(proxyServer.Ipv4) && IPAddress.TryParse(proxyServer.Ipv4, out IPAddress? proxyIpV4))
                {
                    this.Firewall.KillswitchModule.PermitAddress(proxyIpV4);
                }

                if (SdkConfiguration.IPV6ENABLED && !string.IsNullOrEmpty(proxyServer.Ipv6) && IPAddress.TryParse(proxyServer.Ipv6, out IPAddress? proxyIpV6))
                {
                    this.Firewall.KillswitchModule.PermitAddress(proxyIpV6);
                }
            }

            if (parameters.Credentials.HydraRoutesJson != null)
            {
                AddFirewallRulesForServers(parameters.Credentials.HydraRoutesJson);
            }

            // The custom HTTP handler follows the kill switch flag of this start.
            // TunnelStateChanged turns it off again on Connected.
            backendProvider.UseCustomHttpClientHandler = parameters.EnableKillSwitch;
            if (parameters.EnableKillSwitch)
            {
                this.Firewall.KillswitchModule.Enable();
            }
        }

        private void AddFirewallRulesForServers(string hydraRoutesJson)
        {
            JObject jsonObject = JObject.Parse(hydraRoutesJson);
            List<IPAddress> ipAddresses = new List<IPAddress>();

            if (jsonObject != null)
            {
                // Values() yields the value of each top-level property. Values that are not
                // objects, and sections or servers without the expected arrays, are skipped.
                foreach (JObject backendRoute in jsonObject.Values().OfType<JObject>())
                {
                    if (backendRoute["sections"] is JArray { } routeSections)
                    {
                        foreach (var section in routeSections.OfType<JObject>())
                        {
                            if (section?["servers"] is JArray { } sectionsServers)
                            {
                                foreach (var server in sectionsServers.OfType<JObject>())
                                {
                                    if (server?["ips"] is JArray { } ipsArray)
                                    {
                                        foreach (JToken ip in ipsArray)
                                        {
                                            // Text that does not parse is skipped. Contains
                                            // compares addresses by value, so the same address
                                            // listed in two sections is added once.
                                            if (IPAddress.TryParse(ip.Value<string>(), out IPAddress? ipAddress) && !ipAddresses.Contains(ipAddress))
                                            {
                                                ipAddresses.Add(ipAddress);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            foreach (IPAddress ip in ipAddresses)
            {
                this.Firewall.KillswitchModule.PermitAddress(ip);
            }
        }

        /// <summary>
        /// A different primary interface arms a 10-second one-shot check, and every further event
        /// in that time restarts the delay. When the primary interface matches again, the pending
        /// check is cancelled and bypass routes are refreshed.
        /// </summary>
        private void NetworkAddressChanged(object? sender, EventArgs e)
        {
            NetworkInterfaceCatalog.TryGetPrimaryNetworkInterfaceIndex(TunnelNetworkInterface, out NetworkInterfaceIndex primaryNetworkInterface);
            if (primaryNetworkInterface != PrimaryNetworkInterface)
            {
                // Add some delay since the connection may be unstable after changing the network adapter.
                // There should not be a stop due to correction due to adapter change.
                adapterChangedTimer.Change(adapterRestoreTimeout, Timeout.InfiniteTimeSpan);
                return;
            }

            this.Firewall.AutoBypassDomainsModule.InvalidateRoutes();
            adapterChangedTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Disarms itself before checking, so the check runs once per arming.
        /// </summary>
        private void AdapterChangedTimerElapsed(object? arg)
        {
            adapterChangedTimer.Change(Timeout.Infinite, Timeout.Infinite);
            CheckPrimaryAdapterChange();
        }

        /// <summary>
        /// Runs in the background so the timer thread and TunnelStateChanged are not blocked. If
        /// the primary interface still differs, it stops watching address changes and stops the
        /// tunnel with PrimaryNetworkInterfaceChanged, keeping the kill switch enabled.
        /// </summary>
        private void CheckPrimaryAdapterChange()
        {
            logger.LogDebug("Started background check for primary network interface change.");
            Task.Run(async () =>
            {
                const OperationalError error = OperationalError.PrimaryNetworkInterfaceChanged;
                const string errorMessage = "Primary network interface changed.";

                NetworkInterfaceCatalog.TryGetPrimaryNetworkInterfaceIndex(TunnelNetworkInterface, out NetworkInterfaceIndex primaryNetworkInterface);
                if (primaryNetworkInterface != PrimaryNetworkInterface)
                {
                    NetworkChange.NetworkAddressChanged -= NetworkAddressChanged;
                    logger.LogError($"Primary network interface changed. Expected primary network interface index is '{PrimaryNetworkInterfaceIndex}'. Current primary network interface index is '{primaryNetworkInterface}'.");
                    await StopTunnelInternalAsync(error, errorMessage).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Maps each protocol to its tunnel type from the SDK container. Hydra and HydraTcp share
        /// one type, as do the three OpenVPN variants.
        /// </summary>
        private ITunnel CreateTunnel(Protocol protocol)
        {
            return protocol switch
            {
                Protocol.Hydra or Protocol.HydraTcp => SdkProvider.GetRequiredService<HydraTunnel>(),
                Protocol.OpenVpn or Protocol.OpenVpnTcp or Protocol.OpenVpnUdp => SdkProvider.GetRequiredService<OpenVpnTunnel>(),
                Protocol.Wireguard => SdkProvider.GetRequiredService<WireguardTunnel>(),
                Protocol.IPsec => SdkProvider.GetRequiredService<IPsecTunnel>(),
                _ => throw new NotSupportedException($"Protocol {this.protocol} is not supported."),
            };
        }

        /// <summary>
        /// A user stop carries no error code and lets the caller choose whether the kill switch
        /// stays on.
        /// </summary>
        private Task StopTunnelInternalAsync(bool keepKillSwitchEnabled)
        {
            return StopTunnelInternalAsync(keepKillSwitchEnabled, OperationalError.None, default);
        }
        /// <summary>
        /// Stops started from inside, such as traffic leak or adapter change, keep the kill switch
        /// enabled and carry an error code.
        /// </summary>
        private Task StopTunnelInternalAsync(OperationalError error, string errorMessage)
        {
            return StopTunnelInternalAsync(true, error, errorMessage);
        }

        /// <summary>
        /// Order matters here: the quick-failure stopwatch and the health timer go first, then the
        /// semaphore is taken and the firewall defences are reduced. Next the tunnel is stopped and
        /// awaited, disposed, and given a final state if none arrived. Tracking is ended last.
        /// </summary>
        private async Task StopTunnelInternalAsync(bool keepKillSwitchEnabled, OperationalError error, string? errorMessage)
        {
            // Clearing the stopwatch before stopping keeps a requested stop from being taken as an
            // unexpected quick disconnect by the handlers.
            tunnelStopwatch?.Stop();
            tunnelStopwatch = default;
            // Stopping the timer first also lets CheckTunnelState call this method from inside a
            // check: its finally block then finds checkTunnelTimer null and does not re-arm it.
            StopTunnelStateChecking();

            // Waits with no timeout, so a stop requested during a start waits until the start
            // releases the slot.
            tunnelSemaphore.Wait();

            try
            {
                logger.LogDebug($"Tunnel stopping with error: {error}, error message: '{errorMessage}'.");
                this.Firewall.DisableDefenceModulesIfNecessary(keepKillSwitchEnabled);

                // HTTP traffic to the backend uses the custom handler exactly when the kill switch
                // is left enabled.
                backendProvider.UseCustomHttpClientHandler = this.Firewall.KillswitchModule.IsEnabled;

                if (Tunnel != null)
                {
                    // Resolved by Disconnected, Error, any error event or process exit. Any one of
                    // them ends the wait below.
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                    void OnCompleted(object? sender, StateChangedEventArgs e)
                    {
                        if (e.State is OperationalState.TunnelDisconnected or OperationalState.Error)
                        {
                            tcs.TrySetResult(true);
                        }
                    }

                    void OnErrorOccurred(object? sender, ErrorOccurredEventArgs e) => tcs.TrySetResult(true);
                    void OnExited(object? sender, ProcessExitEventArgs e) => tcs.TrySetResult(true);

                    // The permanent handlers are detached first, so events raised while stopping
                    // go only to the three local handlers and not to the proxy.
                    UnsubscribeTunnelEvents(Tunnel);

                    Tunnel.ErrorOccurred += OnErrorOccurred;
                    Tunnel.StateChanged += OnCompleted;
                    Tunnel.Exited += OnExited;

                    await Tunnel.StopVpn(error, errorMessage).ConfigureAwait(false);

                    // The proxy state reflects only events received before the detach. If it is
                    // already final the wait is skipped; otherwise there is no time limit and the
                    // wait ends only when one of the three handlers fires.
                    switch (this.NotificationProxy.TunnelState)
                    {
                        case OperationalState.TunnelDisconnected:
                        case OperationalState.Error:
                            break;
                        default:
                            await tcs.Task.ConfigureAwait(false);
                            break;
                    }

                    Tunnel.ErrorOccurred -= OnErrorOccurred;
                    Tunnel.StateChanged -= OnCompleted;
                    Tunnel.Exited -= OnExited;

                    UnsubscribeTunnelEvents(Tunnel);
                    Tunnel.Dispose();

                    // TunnelDisposing is raised here with a tunnel that has already been disposed.
                    Tunnel = null;

                    logger.LogDebug($"Tunnel stopped. Current state: {NotificationProxy.TunnelState}");
                    // Because events were detached, the proxy may still show a live state. A stop
                    // without a code then pushes the Error state, and a stop with a code goes
                    // through TunnelErrorOccurred, which also moves the state to Disconnected.
                    if (NotificationProxy.TunnelState is not (OperationalState.Error or OperationalState.TunnelDisconnected))
                    {
                        if (error == OperationalError.None)
                        {
                            this.TunnelStateChanged(this, new StateChangedEventArgs(OperationalState.Error, (int)NetworkInterfaceIndex.Unknown, OperationalError.None, default));
                        }
                        else
                        {
                            TunnelErrorOccurred(this, new ErrorOccurredEventArgs(error, errorMessage));
                        }
                    }

                    // Ends the attempt as ConnectionEnd with the stop's error, which is None for a
                    // user stop.
                    if (this.currentConnectionAttemptId.HasValue)
                    {
                        this.connectionTrackingService.EndOperation(TrackingEventType.ConnectionEnd, this.currentConnectionAttemptId.Value, error, errorMessage, null);
                        this.currentConnectionAttemptId = null;
                    }
                }
            }
            catch (WfpSessionException ex)
            {
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(ex.Error, ex.GetUnhandledExceptionErrorMessage(default)));
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Stop tunnel failed");
                TunnelErrorOccurred(this, new ErrorOccurredEventArgs(OperationalError.StopVpnFailed, ex.GetUnhandledExceptionErrorMessage(default)));
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            finally
            {
                tunnelSemaphore.ReleaseSafely();
            }
        }

        /// <summary>
        /// Stops any running tunnel synchronously and logs, rather than rethrows, failures from
        /// that stop. It then detaches from the firewall and disposes the timers, with the
        /// semaphore last. A second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Release managed resources.
                    if (Tunnel != null)
                    {
                        try
                        {
                            StopTunnel(false);
                            UnsubscribeTunnelEvents(Tunnel);
                            Tunnel.Dispose();
                            Tunnel = null;
                        }
                        catch (Exception ex)
                        {
                            logger.LogError(ex, "Stop tunnel failed in dispose.");
                        }
                    }

                    this.Firewall.KillSwitchChanged -= KillSwitchChanged;
                    errorOccurredDelayTimer.Dispose();
                    forceStopTunnelProcessTimer.Dispose();
                    adapterChangedTimer.Dispose();

                    checkTunnelTimer?.Dispose();

                    tunnelSemaphore.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// A required kill switch is enabled and the custom HTTP handler is used. A kill switch
        /// that is on but not required just keeps the handler. With neither, all defence modules
        /// are disabled.
        /// </summary>
        private void EnsureKillSwitch()
        {
            if (this.Firewall.KillswitchModule.IsRequired)
            {
                this.Firewall.KillswitchModule.Enable();
                backendProvider.UseCustomHttpClientHandler = true;
            }
            else
            {
                if (this.Firewall.KillswitchModule.IsEnabled)
                {
                    backendProvider.UseCustomHttpClientHandler = true;
                }
                else
                {
                    this.Firewall.DisableDefenceModules();
                }
            }
        }

        /// <summary>
        /// Schedules a single first check one interval from now and restarts the ping stopwatch.
        /// Each check re-arms the timer itself.
        /// </summary>
        private void StartTunnelStateChecking()
        {
            checkTunnelTimer = new Timer(CheckTunnelState, null, checkTunnelTimerInterval, Timeout.InfiniteTimeSpan);
            checkTunnelStopwatch.Restart();
        }

        /// <summary>
        /// The field is cleared before the timer is disposed, so a check that is already running
        /// sees null and does not re-arm it.
        /// </summary>
        private void StopTunnelStateChecking()
        {
            Timer? timerCopy = checkTunnelTimer;
            checkTunnelTimer = null;

            timerCopy?.Change(Timeout.Infinite, Timeout.Infinite);
            timerCopy?.Dispose();
            checkTunnelStopwatch.Reset();
        }

        /// <summary>
        /// Runs one health check on a thread-pool thread and blocks the timer callback until it
        /// finishes. With ticks about one second apart, the first ping is tried after about 10 s
        /// and repeated on each tick until one succeeds. Without a success, the tunnel is stopped
        /// once more than 30 s have passed.
        /// </summary>
        private void CheckTunnelState(object? state)
        {
            try
            {
                Task.Run(async () =>
                {
                    // Disarmed for the duration of the check. The finally block re-arms it.
                    checkTunnelTimer?.Change(Timeout.Infinite, Timeout.Infinite);

                    try
                    {
                        // Nothing is checked unless the proxy reports Connected and a tunnel
                        // exists. The finally block still re-arms the timer.
                        if (!NotificationProxy.TunnelState.Equals(OperationalState.TunnelConnected) || Tunnel == null)
                        {
                            return;
                        }

                        Tunnel.UpdateTunnelState();

                        if (!RouteViaVpnEnabled)
                        {
                            try
                            {
                                NetworkInterfaceCatalog.TryGetBestNetworkInterfaceIndex(out NetworkInterfaceIndex currentNetworkInterface);
                                // Traffic leaving through an interface other than the tunnel
                                // adapter counts as a leak. The checkTunnelTimer test skips this
                                // when checking was stopped while this check ran.
                                if (TunnelNetworkInterface != currentNetworkInterface && tunnel != null && checkTunnelTimer != null)
                                {
                                    logger.LogError($"Tunnel network interface changed. Expected tunnel network interface index is '{TunnelNetworkInterface}'. Current tunnel network interface index is '{currentNetworkInterface}'.");

                                    const OperationalError error = OperationalError.TrafficLeak;
                                    const string errorMessage = "Traffic is going outside the tunnel.";
                                    await StopTunnelInternalAsync(error, errorMessage).ConfigureAwait(false);

                                    return;
                                }
                            }
                            catch (NetworkInformationException ex)
                            {
                                // Error code 1232 is ignored and the check goes on. Any other code
                                // is rethrown and logged by the outer catch while the tunnel is
                                // still connected.
                                if (ex.ErrorCode != 1232)
                                {
                                    ExceptionDispatchInfo.Capture(ex).Throw();
                                }
                            }
                        }

                        if (checkTunnelStopwatch.Elapsed > TimeSpan.FromSeconds(10))
                        {
                            // Sends a TCP ping to the backend through the tunnel adapter. A
                            // success restarts the stopwatch, which keeps the 30-second limit
                            // below from ever being reached.
                            IPStatus ipStatus = Ping(this.backendProvider.BackendAddress, (int)TunnelNetworkInterface);
                            if (ipStatus == IPStatus.Success)
                            {
                                checkTunnelStopwatch.Restart();
                                return;
                            }
                        }

                        // Reached only when no ping has succeeded for more than 30 seconds. The
                        // tunnel is then stopped with TunnelBroken.
                        if (checkTunnelStopwatch.Elapsed > TimeSpan.FromSeconds(30))
                        {
                            if (tunnel != null)
                            {
                                const OperationalError error = OperationalError.TunnelBroken;
                                const string errorMessage = "Traffic is not going through the tunnel.";
                                logger.LogError($"No successful ping during the last 30 seconds: stopping the tunnel.");
                                await StopTunnelInternalAsync(error, errorMessage).ConfigureAwait(false);
                            }

                            return;
                        }
                    }
                    finally
                    {
                        // Re-arms only if checking was not stopped meanwhile, so a stop from
                        // inside this check also ends the loop.
                        checkTunnelTimer?.Change(checkTunnelTimerInterval, Timeout.InfiniteTimeSpan);
                    }
                }).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (NotificationProxy.TunnelState == OperationalState.TunnelConnected)
                {
                    logger.LogError(ex, "Something goes wrong while tunnel state checking.");
                }
            }
        }

        /// <summary>
        /// Only a switch-off is passed to the HTTP handler flag. Turning the handler on is done
        /// where the kill switch is enabled.
        /// </summary>
        private void KillSwitchChanged(object? sender, ValueEventArgs<bool> e)
        {
            if (!e.Value)
            {
                backendProvider.UseCustomHttpClientHandler = e.Value;
            }
        }

        /// <summary>
        /// Disarms itself so the forced stop runs once, and does nothing if no tunnel exists by
        /// then.
        /// </summary>
        private void ForceStopTunnelProcess(object? arg)
        {
            forceStopTunnelProcessTimer.Change(Timeout.Infinite, Timeout.Infinite);
            Tunnel?.ForceStop();
        }

        /// <summary>
        /// Attaches the ten permanent handlers. UnsubscribeTunnelEvents must detach exactly the
        /// same set, or detached tunnels keep calling into this provider.
        /// </summary>
        private void SubscribeTunnelEvents(ITunnel? tunnel)
        {
            if (tunnel != null)
            {
                tunnel.ErrorOccurred += this.TunnelErrorOccurred;
                tunnel.Exited += this.TunnelExited;
                tunnel.Exiting += this.TunnelExiting;
                tunnel.Fin += this.TunnelFin;
                tunnel.FireshieldDomainBlocked += this.TunnelFireshieldDomainBlocked;
                tunnel.FireshieldUnsafeResourceBlocked += this.TunnelFireshieldUnsafeResourceBlocked;
                tunnel.SocketClosed += this.TunnelSocketClosed;
                tunnel.SocketCreated += this.TunnelSocketCreated;
                tunnel.StateChanged += this.TunnelStateChanged;
                tunnel.TrafficChanged += this.TunnelTrafficChanged;
            }
        }

        private void UnsubscribeTunnelEvents(ITunnel? tunnel)
        {
            if (tunnel != null)
            {
                tunnel.ErrorOccurred -= this.TunnelErrorOccurred;
                tunnel.Exited -= this.TunnelExited;
                tunnel.Exiting -= this.TunnelExiting;
                tunnel.Fin -= this.TunnelFin;
                tunnel.FireshieldDomainBlocked -= this.TunnelFireshieldDomainBlocked;
                tunnel.FireshieldUnsafeResourceBlocked -= this.TunnelFireshieldUnsafeResourceBlocked;
                tunnel.SocketClosed -= this.TunnelSocketClosed;
                tunnel.SocketCreated -= this.TunnelSocketCreated;
                tunnel.StateChanged -= this.TunnelStateChanged;
                tunnel.TrafficChanged -= this.TunnelTrafficChanged;
            }
        }

        /// <summary>
        /// This handler and the next few only pass the event on to the proxy with the tunnel as
        /// sender.
        /// </summary>
        private void TunnelSocketCreated(object? sender, ValueEventArgs<SocketInfo> e)
        {
            NotificationProxy.InvokeSocketCreated(sender, e);
        }

        private void TunnelFireshieldUnsafeResourceBlocked(object? sender, ValueEventArgs<HydraUnsafeBlockedResource> e)
        {
            NotificationProxy.InvokeFireshieldUnsafeResourceBlocked(sender, e);
        }

        private void TunnelFireshieldDomainBlocked(object? sender, ValueEventArgs<long> e)
        {
            NotificationProxy.InvokeFireshieldDomainBlocked(sender, e);
        }

        private void TunnelFin(object? sender, EventArgs e)
        {
            NotificationProxy.InvokeFin(sender);
        }

        private void TunnelExiting(object? sender, ProcessExitEventArgs e)
        {
            NotificationProxy.InvokeExiting(sender, e);
        }

        /// <summary>
        /// A non-zero exit code leads to a full stop with TunnelExited, or with
        /// DisconnectedAfterStart when the exit came within 10 s of connecting and no error was
        /// reported yet. For example, code 1 after 3 s gives DisconnectedAfterStart. The feature
        /// modules are disabled and the kill switch is reapplied before the stop.
        /// </summary>
        private void TunnelExited(object? sender, ProcessExitEventArgs e)
        {
            OperationalError error = OperationalError.TunnelExited;
            string errorMessage = $"Tunnel app exited with code {e.ExitCode}";
            tunnelStopwatch?.Stop();
            if (tunnelStopwatch is { } stopwatch &&
                stopwatch.Elapsed < quickDisconnectTimeout &&
                NotificationProxy.TunnelError == OperationalError.None)
            {
                logger.LogError($"Tunnel has unexpectedly exited with code {e.ExitCode} in {stopwatch.ElapsedMilliseconds} msec.");
                error = OperationalError.DisconnectedAfterStart;
                errorMessage = "Tunnel has unexpectedly exited.";
            }

            tunnelStopwatch = default;
            StopTunnelStateChecking();
            NetworkChange.NetworkAddressChanged -= this.NetworkAddressChanged;

            TunnelNetworkInterface = NetworkInterfaceIndex.Unknown;
            this.Firewall.DisableFeatureModules();
            EnsureKillSwitch();
            // A clean exit with code 0 skips the stop, so the tunnel object stays assigned after
            // this handler.
            if (e.ExitCode != 0)
            {
                StopTunnelInternalAsync(error, errorMessage).GetAwaiter().GetResult();
            }

            // Tracking is ended here only outside a start and only if no other path has already
            // ended it.
            if (this.IsConnectionAttemptAvailable && this.currentConnectionAttemptId.HasValue)
            {
                this.connectionTrackingService.EndOperation(TrackingEventType.ConnectionEnd, this.currentConnectionAttemptId.Value, error, errorMessage, null);
                this.currentConnectionAttemptId = null;
            }

            // Events are detached before the exit is forwarded to the host.
            UnsubscribeTunnelEvents(Tunnel);
            NotificationProxy.InvokeExited(sender, e);
        }

        private void TunnelErrorOccurred(object? sender, ErrorOccurredEventArgs e)
        {
            OperationalError error = e.Error;
            // Consecutive errors with the same code are reported only once. lastError changes only
            // here, after the internet check and when the state is reset, so a different code or a
            // reset must come before the same code is handled again.
            if (error.Equals(lastError?.Error))
            {
                return;
            }

            lastError = e;

            // A None error is stored so it resets the repeat check: a later error with the
            // previous code is handled again. Nothing else happens for None.
            if (lastError.Error == OperationalError.None)
            {
                return;
            }

            logger.LogDebug($"Tunnel error occurred: {e.Error}, error message: {e.Message}");

            tunnelStopwatch?.Stop();
            // The internet check may replace the error with NoInternetConnection. From here on,
            // lastError and error refer to that replacement.
            lastError = CheckInternetConnectionOnError(e);
            error = lastError.Error;
            bool isTrafficLeak = error == OperationalError.TunnelBroken || error == OperationalError.TrafficLeak;
            // TunnelBroken and TrafficLeak are reported to the host only
            // after 10 seconds, through errorOccurredDelayTimer. All other errors are reported
            // immediately.
            if (isTrafficLeak)
            {
                // Workaround for the traffic leak detection.
                // traffic can be normal at this moment, but return to zero during the delay
                errorOccurredDelayTimer.Change(TrafficLeakErrorDelay, Timeout.Infinite);
            }
            else
            {
                // Reports at once. The call also detaches this tunnel's events, so nothing more
                // from it reaches the proxy.
                ProcessErrorOccurred(this);
            }

            // An error within 10 s of connecting is also set on the proxy with a generic message,
            // but only while the proxy holds no error.
            if (tunnelStopwatch is { } stopwatch &&
                stopwatch.Elapsed < quickDisconnectTimeout &&
                NotificationProxy.TunnelError == OperationalError.None)
            {
                logger.LogError($"Tunnel error has unexpectedly handled in {stopwatch.ElapsedMilliseconds} msec.");
                NotificationProxy.SetError(sender, lastError.Error, "Tunnel error has unexpectedly happened.");
            }

            // The error ends the connection for the firewall: the adapter index is cleared,
            // feature modules are disabled, the kill switch is reapplied and health checking
            // stops.
            tunnelStopwatch = default;
            TunnelNetworkInterface = NetworkInterfaceIndex.Unknown;
            this.Firewall.DisableFeatureModules();
            EnsureKillSwitch();
            this.StopTunnelStateChecking();

            // Ends tracking as ConnectionEnd only outside a start. During a start, the
            // StartTunnelAsync catch blocks end it as ConnectionStart.
            if (this.IsConnectionAttemptAvailable &&
                this.currentConnectionAttemptId.HasValue)
            {
                this.connectionTrackingService.EndOperation(
                    TrackingEventType.ConnectionEnd,
                    this.currentConnectionAttemptId.Value,
                    lastError.Error,
                    lastError.Message,
                    null);

                this.currentConnectionAttemptId = null;
            }

            // Passing Disconnected with the error lets TunnelStateChanged run its disconnect
            // cleanup and forward the state. The repeat check there skips it if the state was
            // already Disconnected.
            if (lastError.Error != OperationalError.None)
            {
                TunnelStateChanged(sender, new StateChangedEventArgs(OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown, lastError.Error, lastError.Message));
            }
        }

        /// <summary>
        /// Skipped when the kill switch is on or the backend succeeded within 15 s. Otherwise the
        /// primary interface must be up, and a TCP ping to the backend and then to each internet
        /// check address must succeed at least once. The first success returns; no success throws
        /// the no-internet exception.
        /// </summary>
        private void CheckInternetConnectionBeforeConnectToVpn()
        {
            if (this.Firewall.KillswitchModule.IsEnabled)
            {
                logger.LogDebug($"Killswitch module is enabled. Skipping the internet connection test.");
                return;
            }

            if (DateTimeOffset.UtcNow - backendProvider.LastSuccessfulBackendOperationTimestamp <= this.lastSuccessfulBackendOperationThreshold)
            {
                logger.LogDebug($"Last successful backend operation is performed less than {this.lastSuccessfulBackendOperationThreshold.TotalSeconds} seconds ago. Skipping the internet connection test.");
                return;
            }

            NetworkInterfaceCatalog.TryGetNetworkInterface(PrimaryNetworkInterface, out NetworkInterface? networkInterface);
            if (networkInterface == null || !networkInterface.IsUp())
            {
                throw NetworkInterfaceException.GetNoInternetConnectionException();
            }

            foreach (Uri target in HttpClientManager.InternetCheckAddresses.Prepend(backendProvider.BackendAddress).ToList())
            {
                if (Ping(target) == IPStatus.Success)
                {
                    return;
                }
            }

            throw NetworkInterfaceException.GetNoInternetConnectionException();
        }

        /// <summary>
        /// Cancellation and NoInternetConnection pass through unchanged. For any other error it
        /// TCP-pings each backend address over the primary interface, or over a newly looked-up
        /// interface if the primary one is down. Without any success it sets NoInternetConnection
        /// on the proxy and returns that error instead of the original.
        /// </summary>
        private ErrorOccurredEventArgs CheckInternetConnectionOnError(ErrorOccurredEventArgs e)
        {
            if (e.Error is OperationalError.ConnectionCanceled or OperationalError.NoInternetConnection)
            {
                return e;
            }

            try
            {
                NetworkInterfaceIndex networkInterfaceIndex = PrimaryNetworkInterface;
                NetworkInterfaceCatalog.TryGetNetworkInterface(PrimaryNetworkInterface, out NetworkInterface? networkInterface);
                if (networkInterface == null || !networkInterface.IsUp())
                {
                    NetworkInterfaceCatalog.TryGetPrimaryNetworkInterfaceIndex(TunnelNetworkInterface, out networkInterfaceIndex);
                    // A negative index counts as unknown. The exception is caught below and turned
                    // into NoInternetConnection.
                    if ((int)networkInterfaceIndex < 0)
                    {
                        throw new UnknownNetworkInterfaceException($"Unknown network interface index {networkInterfaceIndex}", (int)networkInterfaceIndex);
                    }
                }

                logger.LogDebug($"Checking network internet connection through the current primary network interface. Expected primary network interface index is '{PrimaryNetworkInterfaceIndex}'. Tunnel network interface index is '{TunnelNetworkInterfaceIndex}'.");
                using (PingClient ping = new PingClient(networkInterfaceIndex, this.dnsResolver))
                {
                    bool success = false;
                    // Each backend URI is resolved and every address is pinged on the URI's port.
                    // The inner break ends the address loop on success and the check after it ends
                    // the URI loop. A failed resolve moves on to the next URI.
                    foreach (Uri backendUri in HttpClientManager.BackendAddresses)
                    {
                        int port = backendUri.GetPort();
                        try
                        {
                            HostEntry hostEntry = dnsResolver.Resolve(backendUri.Host, false);
                            foreach (IPAddress backendIp in hostEntry.AllResolvedAddressList)
                            {
                                try
                                {
                                    PingReply reply = ping.TcpPing(backendIp, port);
                                    success = reply.Status == IPStatus.Success;
                                    if (success)
                                    {
                                        logger.LogDebug($"Successful TCP connection to {backendIp}:{port}. Primary network adapter has internet connection.");
                                        break;
                                    }

                                    logger.LogDebug($"Failed TCP connection to {backendIp}:{port} with status {reply.Status}");
                                }
                                catch (Exception ex)
                                {
                                    logger.LogDebug(ex, $"Failed TCP connection to {backendIp}:{port}");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.LogWarning(ex, "Failed to get cached resolved addresses for host '" + backendUri.Host + "'");
                            continue;
                        }

                        if (success)
                        {
                            break;
                        }
                    }

                    // Only reached with no success: every URI failed to resolve or every address
                    // failed its ping.
                    if (!success)
                    {
                        logger.LogError($"No internet connection. All TCP pings through primary network interface {networkInterfaceIndex} failed.");
                        NotificationProxy.SetError(this, OperationalError.NoInternetConnection, $"No internet connection causes tunnel error {e.Error}.");
                        return new ErrorOccurredEventArgs(OperationalError.NoInternetConnection, "No internet connection");
                    }

                    return e;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "No internet connection.");
                NotificationProxy.SetError(this, OperationalError.NoInternetConnection, $"No internet connection causes tunnel error {e.Error}.");
                return new ErrorOccurredEventArgs(OperationalError.NoInternetConnection, ex.GetUnhandledExceptionErrorMessage("No internet connection"));
            }
        }

        /// <summary>
        /// Sends a TCP ping through the given interface index. Every exception is logged and
        /// returned as IPStatus.Unknown, which callers treat like any other failure.
        /// </summary>
        private IPStatus Ping(Uri target, int interfaceIndex = 0)
        {
            logger.LogDebug($"Executing Ping with target: {target} and interface index: {interfaceIndex}");

            try
            {
                using (PingClient ping = new PingClient(interfaceIndex, this.dnsResolver))
                {
                    logger.LogDebug($"Ping using TCP connection to {target}");
                    PingReply reply = ping.TcpPing(target, logger);

                    logger.LogDebug($"Ping status: {reply.Status} in {reply.RoundTripTime}");
                    return reply.Status;
                }
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, $"Ping to {target} failed");
            }

            logger.LogDebug($"Ping status: Unknown");
            return IPStatus.Unknown;
        }

        /// <summary>
        /// Used both as the timer callback and as a direct call. It disarms the timer, detaches the
        /// current tunnel's events and reports lastError as it stands now, so a newer error stored
        /// during the 10-second delay is the one reported.
        /// </summary>
        private void ProcessErrorOccurred(object? state)
        {
            errorOccurredDelayTimer.Change(Timeout.Infinite, Timeout.Infinite);
            UnsubscribeTunnelEvents(Tunnel);
            NotificationProxy.SetError(this, lastError);
        }

        /// <summary>
        /// The kill switch waits until more than 1000 bytes have passed in total, and only when it
        /// is required. Each update also goes to tracking while an attempt id exists, and then to
        /// the host.
        /// </summary>
        private void TunnelTrafficChanged(object? sender, TrafficCountersEventArgs e)
        {
            if (e.Rx + e.Tx > KILLSWITCHDELAYBYTES &&
                this.Firewall.KillswitchModule.IsRequired)
            {
                this.Firewall.KillswitchModule.Enable();
            }

            if (this.currentConnectionAttemptId.HasValue)
            {
                this.connectionTrackingService.OperationInvoked(this.currentConnectionAttemptId.Value, e);
            }

            NotificationProxy.InvokeTrafficChanged(sender, e);
        }

        private void TunnelSocketClosed(object? sender, ValueEventArgs<SocketInfo> e)
        {
            NotificationProxy.InvokeSocketClosed(sender, e);
        }

        /// <summary>
        /// A repeated state is dropped. Otherwise the adapter index is taken from the event,
        /// Connected starts the quick-failure stopwatch and crash records, and Disconnected or
        /// Error tears down firewall features and registry entries. The firewall rules are then
        /// updated, health and adapter watching starts on Connected, and the state goes to the
        /// proxy last.
        /// </summary>
        private void TunnelStateChanged(object? sender, StateChangedEventArgs e)
        {
            if (e.State == lastState)
            {
                return;
            }

            lastState = e.State;

            logger.LogDebug($"[OnTunnelStateChanged] State={e.State}, TunnelAdapterIndex={e.TunnelAdapterIndex}");
            TunnelNetworkInterface = e.TunnelAdapterIndex == (int)NetworkInterfaceIndex.Unknown ? NetworkInterfaceIndex.Unknown : new NetworkInterfaceIndex(e.TunnelAdapterIndex);

            switch (e.State)
            {
                case OperationalState.TunnelConnected:
                    // Once connected, backend HTTP traffic no longer uses the custom handler.
                    backendProvider.UseCustomHttpClientHandler = false;
                    tunnelStopwatch = new Stopwatch();
                    tunnelStopwatch.Start();

                    AddConnectionInfoToCrashStorage();
                    break;
                case OperationalState.Error:
                case OperationalState.TunnelDisconnected:
                    NetworkChange.NetworkAddressChanged -= this.NetworkAddressChanged;
                    tunnelStopwatch?.Stop();
                    // A drop within 10 s of connecting becomes DisconnectedAfterStart through
                    // TunnelErrorOccurred, and this handler returns early. TunnelErrorOccurred
                    // clears the stopwatch, so its own Disconnected call does not come back here;
                    // for a Disconnected event it is skipped entirely because lastState already
                    // matches.
                    if (tunnelStopwatch is { } stopwatch &&
                        stopwatch.Elapsed < quickDisconnectTimeout &&
                        NotificationProxy.TunnelError == OperationalError.None)
                    {
                        logger.LogError($"Tunnel has unexpectedly disconnected in {stopwatch.ElapsedMilliseconds} msec.");
                        TunnelErrorOccurred(this, new ErrorOccurredEventArgs(OperationalError.DisconnectedAfterStart, "Tunnel has unexpectedly disconnected."));
                        return;
                    }

                    tunnelStopwatch = default;
                    // The server addresses permitted for this connection are removed from the kill
                    // switch.
                    this.Firewall.KillswitchModule.RemoveAllPermitAddresses();
                    if (e.State == OperationalState.Error)
                    {
                        // Checking stops here only on Error. On Disconnected, CheckTunnelState
                        // returns early while the proxy state is not Connected.
                        StopTunnelStateChecking();
                    }

                    this.Firewall.DisableFeatureModules();
                    ClearRegistryFromAdapter();
                    break;
            }

            // The firewall learns the adapter index first, including Unknown after a disconnect,
            // and then the new state.
            this.Firewall.UpdateVirtualAdapterInterfaceIndex(TunnelNetworkInterface);
            this.Firewall.UpdateRulesOnTunnelStateChange(e.State, this.Tunnel, RouteViaVpnEnabled);

            // CONNECTED
            if (e.State == OperationalState.TunnelConnected)
            {
                // The health timer runs only when routing via VPN is off.
                if (!RouteViaVpnEnabled)
                {
                    StartTunnelStateChecking();
                }

                // Besides the one-off check right away, the subscription below watches for later
                // changes. The disconnect branch above removes it.
                CheckPrimaryAdapterChange();
                NetworkChange.NetworkAddressChanged += this.NetworkAddressChanged;
            }

            if (e.State != OperationalState.TunnelConnecting)
            {
                // The DNS cache is refreshed in the background on every accepted state except
                // Connecting.
                _ = Task.Run(this.dnsResolver.UpdateCache);
            }

            NotificationProxy.SetState(sender, e);
        }

        /// <summary>
        /// Records the tunnel adapter, its interface id and the IPsec connection or WireGuard
        /// service name in crash storage and saves it. ClearRegistryFromAdapter clears these
        /// entries on Disconnected or Error.
        /// </summary>
        private void AddConnectionInfoToCrashStorage()
        {
            if (Tunnel == null)
            {
                return;
            }

            crashStorage.WintunAdapters.TryAddDescription(Tunnel?.AdapterName);
            if (TunnelNetworkInterface != (int)NetworkInterfaceIndex.Unknown &&
                NetworkInterfaceCatalog.TryGetNetworkInterface(TunnelNetworkInterface, out NetworkInterface? networkInterface) &&
                networkInterface != null)
            {

                crashStorage.WintunAdapters.TryAddId(networkInterface.Id);
            }

            switch (protocol)
            {
                case Protocol.IPsec:
                    crashStorage.IPsec.TryAdd(Tunnel?.AdapterName);
                    break;
                case Protocol.Wireguard:
                    crashStorage.Services.TryAdd(Tunnel?.VpnServiceName);
                    break;
            }

            crashStorage.Save();
        }

        /// <summary>
        /// Clears registry entries for the recorded adapters and the list for the current protocol,
        /// then saves. Other protocols only get the adapter cleanup.
        /// </summary>
        private void ClearRegistryFromAdapter()
        {
            crashStorage.WintunAdapters.ClearRegistryNetworkList(logger);
            crashStorage.WintunAdapters.ClearRegistryTcpipParameters(logger);

            switch (protocol)
            {
                case Protocol.IPsec:
                    crashStorage.IPsec.Connections.Clear();
                    break;
                case Protocol.Wireguard:
                    crashStorage.Services.Services.Clear();
                    break;
            }

            crashStorage.Save();
        }

        /// <summary>
        /// Ends the attempt as ConnectionStart, unlike the ConnectionEnd used after a successful
        /// connection, and clears the id so no later handler ends it again.
        /// </summary>
        private void TrackEndOfConnectionAttempt(OperationalError errorCode, string errorMessage, string? connectionLog)
        {
            if (this.currentConnectionAttemptId.HasValue)
            {
                this.connectionTrackingService.EndOperation(
                    TrackingEventType.ConnectionStart,
                    this.currentConnectionAttemptId.Value,
                    errorCode,
                    errorMessage,
                    connectionLog);

                this.currentConnectionAttemptId = null;
            }
        }
    }
}
