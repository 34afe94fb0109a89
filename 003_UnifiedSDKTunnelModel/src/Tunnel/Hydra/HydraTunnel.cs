/*
 * Adapts the engine object `melrador` to the `TunnelBase` contract. `StartVpn` fetches the remote
 * Hydra configurations, applies the Fireshield settings (remote first, then the client's
 * override), builds a `HydraConfiguration` and hands it to `melrador.StartAsync`. Engine events
 * are forwarded to the base `Invoke*` methods, and an engine error starts an asynchronous
 * `StopVpn`. Fin, Exiting and Exited events arm a one-shot 5-second timer, which reports the
 * recorded error only if the tunnel is still Connected when it fires. When the engine reports
 * Connected, the connected server is found by matching the engine's IPs against the default routes
 * of the `hydraConfig` built by `StartVpn`.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Quirks;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config.Section;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Fireshield;
using SocketInfo = UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common.SocketInfo;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra
{
    /// <summary>
    /// VPN tunnel implementation for Hydra application.
    /// </summary>
    internal sealed class HydraTunnel : TunnelBase
    {
        #region Fields

        /// <summary>
        /// Used for the Exited event and for the exit detected in `OnUpdateTunnelState`.
        /// </summary>
        private const string HydraErrorExitMsg = "Hydra process exited unexpectedly";
        /// <summary>
        /// Used for the Fin and Exiting events and as the timer callback's fallback when no error
        /// state was recorded.
        /// </summary>
        private const string HydraCrashMsg     = "Hydra process crashed unexpectedly";

        #region SDK vars.
        private readonly ILogger<HydraTunnel> logger;
        private readonly SdkConfiguration config;
        private readonly Quirk quirk;
        private readonly RemoteConfigurationService remoteConfigurationService;
        private readonly FireshieldService fireshield;
        private readonly BackendProvider backend;
        private readonly MelraDor melrador;
        #endregion

        #region State vars.
        /// <summary>
        /// Volatile because `TryToRaiseInvokeErrorTimer` reads it from engine event callbacks,
        /// which may run on other threads than `Dispose`.
        /// </summary>
        private volatile bool disposedValue;
        /// <summary>
        /// Stays HydraTcp until `StartVpn` assigns the requested protocol; it is passed into the
        /// `TunnelException`s thrown by `GetConnectedServer`.
        /// </summary>
        private Core.Model.Enums.Protocol protocol = Core.Model.Enums.Protocol.HydraTcp;

        /// <summary>
        /// Null until the engine first reports Connected and `GetConnectedServer` succeeds.
        /// </summary>
        private ProvidedServer connectedServer;
        /// <summary>
        /// Assigned by `StartVpn`; `GetConnectedServer` searches its default route sections, so
        /// with no config no server can match.
        /// </summary>
        private HydraConfiguration hydraConfig;

        /// <summary>
        /// One-shot timer that delays error reporting after an engine exit; it has no period and is
        /// armed only by `TryToRaiseInvokeErrorTimer`.
        /// </summary>
        private readonly Timer invokeErrorTimer;
        private readonly TimeSpan invokeErrorDelay = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Written by the exit and fin handlers and read by the timer callback, so the latest
        /// recorded event decides which error gets reported.
        /// </summary>
        private ErrorOccurredEventArgs invokeErrorState;
        #endregion

        #endregion

        #region Ctor.

        public HydraTunnel(
            MelraDor melrador,
            SdkConfiguration config,
            FireshieldService fireshield,
            BackendProvider backend,
            ILogger<HydraTunnel> logger,
            Quirk quirk,
            RemoteConfigurationService remoteConfigurationService)
        {
            this.melrador = melrador;

            this.config = config;
            this.quirk = quirk;
            this.remoteConfigurationService = remoteConfigurationService;

            this.fireshield = fireshield;
            this.backend = backend;

            this.logger = logger;

            // This constructor overload leaves the timer disarmed (infinite due time) until
            // `TryToRaiseInvokeErrorTimer` calls Change.
            invokeErrorTimer = new Timer(MelradorInvokeError);

            // Subscribing here means engine events are bridged for the tunnel's whole lifetime,
            // even before `StartVpn`.
            SubscribeEvents();
        }

        #endregion

        #region Public properties.

        public override string ProcessPath => melrador.ProcessPath;
        public override string AdapterName => melrador.AdapterName;
        public override string VpnServiceName => null;

        #endregion

        #region Public functions.

        /// <summary>
        /// Retrieve session information.
        /// </summary>
        public override ISessionInfo GetSessionInfo() => melrador.GetSessionInfo();

        /// <summary>
        /// Get connected server info.
        /// </summary>
        public override ProvidedServer GetConnectedServerInfo() => connectedServer;

        /// <summary>
        /// Start Hydra VPN tunnel asynchronously.
        /// </summary>
        public override async Task StartVpn(IStartTunnelParameters config, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                // Recorded before the parameter type check, so a later `GetConnectedServer`
                // failure reports the last requested protocol.
                protocol = config.Protocol;

                if (config is not IStartHydraTunnelParameters parameters)
                    throw new ArgumentException($"Parameters must implement {nameof(IStartHydraTunnelParameters)} interface.", nameof(config));

                // Reports None first to clear any error left by a previous session, then announces
                // Connecting.
                InvokeErrorOccurred(new ErrorOccurredEventArgs(OperationalError.None, null));
                InvokeStateChanged(new StateChangedEventArgs(OperationalState.TunnelConnecting, (int)NetworkInterfaceIndex.Unknown));

                logger.LogDebug($"[{nameof(StartVpn)}] Starting tunnel");

                // Hydra logs are turned off only for a severity of "off" in any letter case; a
                // null or any other severity enables them.
                this.config.EnableHydraLogs = !string.Equals(parameters.Severity, "off", StringComparison.OrdinalIgnoreCase);

                token.ThrowIfCancellationRequested();

                // The two entries read below, "sdk_hydra_fireshield" and "sdk_hydra_template", are
                // indexed directly, so both must be present in the returned configurations.
                var configs = await remoteConfigurationService.GetHydraConfigurations(parameters.AccessToken, token);

                // read fireshield settings in SDK Hydra template..
                fireshield.ApplyFireshieldConfig(configs["sdk_hydra_fireshield"].Configuration, FireshieldConfigurationType.Remote);

                // override fireshield templates with clients (if needed)
                if (!string.IsNullOrEmpty(parameters.HydraFireshieldConfig))
                    fireshield.ApplyFireshieldConfig(parameters.HydraFireshieldConfig, FireshieldConfigurationType.Client);

                // The cached provide-configuration patch is optional: with nothing cached, null is
                // passed and only the template and parameters shape the config.
                hydraConfig = parameters.ToHydraConfig(serviceConfig: this.config,
                    config: new(configs["sdk_hydra_template"].Configuration),
                    fireshield: fireshield,
                    provideConfigPatch: backend.GetCachedHydraProvideConfiguration()?.ConfigPatch,
                    logger: logger);
                logger.LogDebug("Applied patches to the HydraConfiguration");


                // Completes when the engine has started; the Connected state itself arrives later
                // through `MelradorStateChanged`.
                await melrador.StartAsync(hydraConfig, parameters, token).ConfigureAwait(false);

                logger.LogDebug($"[{nameof(StartVpn)}] Tunnel connected");
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is rethrown with its original stack trace and is not logged as a
                // failure.
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
            catch (Exception e)
            {
                // If cancellation was requested meanwhile, this throws
                // `OperationCanceledException` instead, so the original failure is neither logged
                // nor rethrown.
                token.ThrowIfCancellationRequested();

                logger.LogError(e, $"[{nameof(StartVpn)}] failed");

                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        /// <summary>
        /// Stop Hydra VPN tunnel asynchronously.
        /// </summary>
        public override Task StopVpn() => StopVpn(OperationalError.None, null);
        /// <summary>
        /// Stops the engine and, when `error` is not None, reports the error followed by
        /// Disconnected; any failure is wrapped in `HydraException`.
        /// </summary>
        public override async Task StopVpn(OperationalError error, string errorMessage)
        {
            try
            {
                logger.LogDebug($"[{nameof(StopVpn)}] called with error {error} and message '{errorMessage}'.");

                // Disarms a pending delayed error so that an explicit stop is not followed by a
                // late crash report.
                invokeErrorTimer.Change(Timeout.Infinite, Timeout.Infinite);

                // When the engine is already closed, only a non-None stop is reported, as an
                // error followed by Disconnected.
                if (melrador.IsClosedOrInvalid)
                {
                    if (error != OperationalError.None)
                    {
                        InvokeErrorOccurred(new ErrorOccurredEventArgs(error, errorMessage));
                        InvokeStateChanged(new StateChangedEventArgs(OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown, error, errorMessage));
                    }
                    return;
                }

                // The wait below blocks the calling thread for up to 3000 ms. Whichever
                // `ErrorOccurred` arrives first on this tunnel, for example one bridged by
                // `MelradorErrorOccurred`, replaces the error and message; on timeout the original
                // InvalidConfiguration stands.
                if (error == OperationalError.InvalidConfiguration)
                {
                    // wait a short time for a more detailed error to arrive.
                    var tcs = new TaskCompletionSource<ErrorOccurredEventArgs>();
                    void DetailedErrorOccurred(object sender, ErrorOccurredEventArgs e) => tcs.TrySetResult(e);
                    ErrorOccurred += DetailedErrorOccurred;
                    if (tcs.Task.Wait(3000))
                    {
                        error = tcs.Task.Result.Error;
                        errorMessage = tcs.Task.Result.Message;
                    }
                    // Removed whether or not the wait timed out, so the temporary handler never
                    // outlives this call.
                    ErrorOccurred -= DetailedErrorOccurred;
                }

                // The error code is passed to the engine as its integer value; None becomes 0.
                await melrador.StopAsync((int)error).ConfigureAwait(false);

                logger.LogDebug($"[{nameof(StopVpn)}] Tunnel disconnected");

                // A plain stop with None raises no events here; its Disconnected state is left to
                // the engine's own state events.
                if (error != OperationalError.None)
                {
                    InvokeErrorOccurred(new ErrorOccurredEventArgs(error, errorMessage));
                    InvokeStateChanged(new StateChangedEventArgs(OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown, error, errorMessage));
                }
            }
            catch (Exception e)
            {
                // Also wraps failures from the event handlers invoked above and from
                // `melrador.StopAsync`.
                throw new HydraException("Failed to stop hydra.", e);
            }
        }

        public override string GetConnectionLog() => melrador.GetConnectionLog();

        public override Socket CreateProtectedSocket() => melrador.CreateProtectedSocket();
        public override void ReleaseProtectedSocket(Socket socket) => melrador.ReleaseProtectedSocket(socket);

        /// <summary>
        /// Kills the first running process whose name matches the engine executable's file name
        /// without extension; other matches are left running, and any failure is only logged.
        /// </summary>
        public override void ForceStop()
        {
            string processName = null;
            try
            {
                processName = Path.GetFileNameWithoutExtension(ProcessPath);
                var process = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase));
                process?.Kill();
            }
            catch (Exception e)
            {
                logger.LogError(e, $"[{nameof(ForceStop)}] failed for process '{processName}'");
            }
        }

        #region IDisposable.

        /// <summary>
        /// Runs `base.Dispose` on every call, but stops the VPN and releases resources only once,
        /// guarded by `disposedValue`.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        // Blocks synchronously on the stop; a failure is logged so that the timer
                        // and engine are still disposed.
                        StopVpn().GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, $"[{nameof(StopVpn)}] failed.");
                    }

                    invokeErrorTimer.Dispose();
                    melrador.Dispose();

                    // Unsubscribing after melrador.Dispose means engine events raised during shutdown
                    // are still forwarded.
                    UnsubscribeEvents();
                }

                // Set after the teardown, so exit events raised during `melrador.Dispose` can
                // still arm the timer, though it is already disposed by then.
                disposedValue = true;
            }
        }

        #endregion

        #endregion

        #region Private functions.

        /// <summary>
        /// Starts from the last reported state and overrides it only when the engine process is
        /// missing or has exited; a null Process counts as exited.
        /// </summary>
        protected override StateChangedEventArgs OnUpdateTunnelState()
        {
            // base state
            var state = GetLastTunnelState();

            // check current state
            var exited = melrador.Process?.HasExited ?? true;
            if (exited)
            {
                // A missing or exited process counts as a drop only if the tunnel was Connected,
                // or was Connecting with a process already started. That case reports
                // TunnelProcessStartFailed when Connecting and TunnelBroken when Connected.
                if (TunnelState == OperationalState.TunnelConnected ||
                    TunnelState == OperationalState.TunnelConnecting && melrador.Process != null)
                {
                    // A process that was started but died while Connecting reports
                    // TunnelProcessStartFailed; one that dies after Connected reports
                    // TunnelBroken.
                    state = new StateChangedEventArgs(OperationalState.TunnelDisconnected,
                        (int)NetworkInterfaceIndex.Unknown,
                        TunnelState == OperationalState.TunnelConnecting ? OperationalError.TunnelProcessStartFailed : OperationalError.TunnelBroken,
                        HydraErrorExitMsg);
                }
            }

            return state;
        }

        /// <summary>
        /// Builds the public server info from the IPs shared by the descriptor and the connected
        /// list; unparsable strings are skipped. Among several addresses of one family the last one
        /// wins, so connected IPv4 [A, B] yields B, and a family with no match stays null.
        /// </summary>
        private static ProvidedServer CreateServerInfoFromHydraConfig(ServerDescriptorSection connectedIps, ServerDescriptorSection server)
        {
            var commonIps = server.Ips.Intersect(connectedIps.Ips);

            IPAddress v4 = null;
            IPAddress v6 = null;

            foreach (var ipStr in commonIps)
            {
                if (!IPAddress.TryParse(ipStr, out var ip))
                    continue;

                switch (ip.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        v4 = ip;
                        break;
                    case AddressFamily.InterNetworkV6:
                        v6 = ip;
                        break;
                }
            }

            return new ProvidedServer
            {
                Name = server.Name,
                Country = server.Labels?.Country,
                Labels = server.Labels != null
                    ? new ServerLabels
                    {
                        City = server.Labels?.City,
                        Country = server.Labels?.Country,
                        State = server.Labels?.State
                    }
                    : null,
                IPv4 = v4?.ToString(),
                IPv6 = v6?.ToString(),
            };
        }

        #region Events.
        /// <summary>
        /// Subscribe events.
        /// </summary>
        private void SubscribeEvents()
        {
            // The same ten handlers are removed in `UnsubscribeEvents`; both lists must stay in
            // step.
            melrador.ErrorOccurred += MelradorErrorOccurred;
            melrador.StateChanged += MelradorStateChanged;
            melrador.Exited += MelradorExited;
            melrador.Exiting += MelradorExiting;
            melrador.Fin += MelradorFin;
            melrador.FireshieldDomainBlocked += MelradorFireshieldDomainBlocked;
            melrador.FireshieldUnsafeResourceBlocked += MelradorFireshieldUnsafeResourceBlocked;
            melrador.SocketClosed += MelradorSocketClosed;
            melrador.SocketCreated += MelradorSocketCreated;
            melrador.TrafficChanged += MelradorTrafficChanged;
        }

        /// <summary>
        /// Unsubscribe events.
        /// </summary>
        private void UnsubscribeEvents()
        {
            melrador.ErrorOccurred -= MelradorErrorOccurred;
            melrador.StateChanged -= MelradorStateChanged;
            melrador.Exited -= MelradorExited;
            melrador.Exiting -= MelradorExiting;
            melrador.Fin -= MelradorFin;
            melrador.FireshieldDomainBlocked -= MelradorFireshieldDomainBlocked;
            melrador.FireshieldUnsafeResourceBlocked -= MelradorFireshieldUnsafeResourceBlocked;
            melrador.SocketClosed -= MelradorSocketClosed;
            melrador.SocketCreated -= MelradorSocketCreated;
            melrador.TrafficChanged -= MelradorTrafficChanged;
        }

        /// <summary>
        /// Bridge a traffic changed event.
        /// </summary>
        private void MelradorTrafficChanged(object sender, TrafficCountersEventArgs e) => InvokeTrafficChanged(e);

        /// <summary>
        /// Bridge a socket created event.
        /// </summary>
        private void MelradorSocketCreated(object sender, ValueEventArgs<SocketInfo> e) => InvokeSocketCreated(e.Value);

        /// <summary>
        /// Bridge a socket closed event.
        /// </summary>
        private void MelradorSocketClosed(object sender, ValueEventArgs<SocketInfo> e) => InvokeSocketClosed(e.Value);

        /// <summary>
        /// Bridge a fireshield blocked resource event.
        /// </summary>
        private void MelradorFireshieldUnsafeResourceBlocked(object sender, ValueEventArgs<Core.RPC.Events.HydraUnsafeBlockedResource> e) => InvokeFireshieldUnsafeResourceBlocked(e.Value);

        /// <summary>
        /// Bridge a fireshield blocked domain event.
        /// </summary>
        private void MelradorFireshieldDomainBlocked(object sender, ValueEventArgs<long> e) => InvokeFireshieldDomainBlocked(e.Value);

        /// <summary>
        /// Bridge a fin event.
        /// </summary>
        private void MelradorFin(object sender, EventArgs e)
        {
            // A Fin is treated as a crash that gets reported after the timer delay if the tunnel
            // is still Connected then.
            InvokeFin();

            TryToRaiseInvokeErrorTimer(new ErrorOccurredEventArgs(OperationalError.TunnelExited, HydraCrashMsg));
        }

        /// <summary>
        /// Bridge exiting event.
        /// </summary>
        private void MelradorExiting(object sender, ProcessExitEventArgs e)
        {
            InvokeExiting(e.ExitCode);

            // The engine's exit code is cast directly to OperationalError, so exit code 0 maps to
            // None and does not arm the timer.
            TryToRaiseInvokeErrorTimer(new ErrorOccurredEventArgs((OperationalError)e.ExitCode, HydraCrashMsg));
        }

        /// <summary>
        /// Bridge exited event.
        /// </summary>
        private void MelradorExited(object sender, ProcessExitEventArgs e)
        {
            InvokeExited(e.ExitCode);

            // Exit code 0 casts to None and only overwrites the recorded state without arming the
            // timer.
            TryToRaiseInvokeErrorTimer(new ErrorOccurredEventArgs((OperationalError)e.ExitCode, HydraErrorExitMsg));
        }

        /// <summary>
        /// Ignored after disposal; otherwise the event's state is stored and the timer is armed
        /// only for a non-None error.
        /// </summary>
        private void TryToRaiseInvokeErrorTimer(ErrorOccurredEventArgs state)
        {
            if (!disposedValue)
            {
                // The state is recorded even for None. That replaces any earlier error but
                // leaves an already armed timer running.
                invokeErrorState = state;
                if (state.Error != OperationalError.None)
                {
                    // Due in 5 s with no repetition; each rearm restarts the countdown, so with
                    // two quick exits only the later one's state is reported.
                    invokeErrorTimer.Change(invokeErrorDelay, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Bridge state changed event.
        /// </summary>
        private void MelradorStateChanged(object sender, StateChangedEventArgs e)
        {
            // bridge and connected event.
            if (e.State == OperationalState.TunnelConnected)
                GetConnectedServer();

            InvokeStateChanged(e);
        }

        /// <summary>
        /// Bridge a error event.
        /// </summary>
        private void MelradorErrorOccurred(object sender, ErrorOccurredEventArgs e)
        {
            InvokeErrorOccurred(e.Error, e.Message);

            logger.LogDebug($"MelradorError occurred, error: {e.Error}");

            // do not wait, process error asynchronously.
            Task.Run(() => StopVpn(e.Error, e.Message));
        }
        #endregion

        /// <summary>
        /// Resolves the server the engine reports as connected to exactly one server descriptor in
        /// `hydraConfig` and stores it in `connectedServer`; an empty IP list or zero or several
        /// matches throw an Internal `TunnelException`.
        /// </summary>
        private void GetConnectedServer()
        {
            // get ips
            var serverInfo = melrador.QueryConnectedServerInfo();
            if (serverInfo == null)
            {
                logger.LogError($"[{nameof(GetConnectedServer)}] {nameof(melrador.QueryConnectedServerInfo)} returned bad server information '{serverInfo}'");
                throw new TunnelException(OperationalError.Internal, ErrorGetConnectedServerInfo, protocol, GetConnectionLog());
            }

            ServerDescriptorSection connectedIps;
            if (quirk.ConnectedServerIp != null)
            {
                connectedIps = new ServerDescriptorSection() { Ips = new Config.ConfigArray<string>(quirk.ConnectedServerIp.Split(';')) };
            }
            else
            {
                connectedIps = new ServerDescriptorSection(serverInfo);
            }
            if (connectedIps.Ips == null || connectedIps.Ips.Count == 0)
            {
                logger.LogError($"[{nameof(GetConnectedServer)}] {nameof(melrador.QueryConnectedServerInfo)} returned bad server information '{serverInfo}'");
                throw new TunnelException(OperationalError.Internal, ErrorGetConnectedServerInfo, protocol, GetConnectionLog());
            }

            // Collects every descriptor in every section of the default route that shares at least
            // one IP with the connected list.
            List<ServerDescriptorSection> servers = new List<ServerDescriptorSection>();

            // try find server with ip
            var defaultSection = hydraConfig?.Sd?.Routes?.Default;
            if (defaultSection?.Sections != null)
            {
                foreach (var section in defaultSection.Sections)
                {
                    if (section.ServerDescriptors != null)
                    {
                        foreach (var serverDescriptor in section.ServerDescriptors)
                        {
                            if (serverDescriptor.Ips.Intersect(connectedIps.Ips).Any())
                            {
                                servers.Add(serverDescriptor);
                            }
                        }
                    }
                }
            }

            // Duplicates are removed by the descriptor type's equality before the count check, so
            // the same descriptor listed in two sections still counts once.
            servers = servers.Distinct().ToList();
            if (servers.Count != 1)
            {
                logger.LogError($"[{nameof(GetConnectedServer)}] found {servers.Count} connected servers");
                throw new TunnelException(OperationalError.Internal, ErrorGetConnectedServerInfo, protocol, GetConnectionLog());
            }

            // desired server
            var server = servers.First();

            // store it
            connectedServer = CreateServerInfoFromHydraConfig(connectedIps, server);
        }

        /// <summary>
        /// Runs on a timer thread 5 s after an exit or fin. It reports the error only if the tunnel
        /// still counts as Connected, falling back to TunnelExited when no state was recorded.
        /// </summary>
        private void MelradorInvokeError(object state)
        {
            if (TunnelState == OperationalState.TunnelConnected)
            {
                InvokeErrorOccurred(invokeErrorState ?? new ErrorOccurredEventArgs(OperationalError.TunnelExited, HydraCrashMsg));
            }
        }
        #endregion
    }
}
