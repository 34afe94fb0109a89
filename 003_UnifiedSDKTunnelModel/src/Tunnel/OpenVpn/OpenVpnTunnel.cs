/*
 * Runs an OpenVPN tunnel. StartVpn stores the parameters, reports TunnelConnecting, and has
 * VpnProcessHandler launch the executable with the servers, credentials and configured file paths.
 * It then connects ManagementTcpClient, retrying, and turns on state and byte-count notifications.
 * StartVpn returns at that point; the connected state arrives later. ManagementDataHandler parses
 * what the management interface sends, and its events are forwarded as this tunnel's state, error
 * and traffic events or record the connected server. StopVpn stops the process, killing it if it
 * has not exited after ten seconds, and then reports TunnelDisconnected. OnUpdateTunnelState turns
 * a process that is gone while the tunnel is running into an Error state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Quirks;
using UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers;
using ProtocolType = System.Net.Sockets.ProtocolType;
using Socket = System.Net.Sockets.Socket;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn
{
    /// <summary>
    /// OpenVPN over TCP or UDP: openvpn.exe runs under <see cref="VpnProcessHandler"/>, and its
    /// state, errors and byte counts come in over the management interface.
    /// </summary>
    internal sealed class OpenVpnTunnel : TunnelBase
    {
        /// <summary>
        /// Message of the Error state that OnUpdateTunnelState reports when the process is gone.
        /// </summary>
        private const string OpenVpnErrorExitMsg = "OpenVPN process is not running.";
        private static readonly TimeSpan ManagementConnectTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// With a 30-second deadline and a 500 ms pause between attempts, fast-failing connects
        /// give roughly 60 tries before startup fails.
        /// </summary>
        private static readonly TimeSpan ManagementConnectRetryDelay = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan ProcessExitTimeout = TimeSpan.FromSeconds(10);

        private readonly SdkConfiguration config;
        private readonly VpnProcessHandler processHandler;
        private readonly ManagementDataHandler dataHandler;
        private readonly ManagementTcpClient managementClient;
        private readonly ILogger<OpenVpnTunnel> logger;
        /// <summary>
        /// One object is returned by every GetSessionInfo call.
        /// </summary>
        private readonly EmptySessionInfo sessionInfo = new();
        /// <summary>
        /// Set by StartVpn; until then GetConnectionLog returns null and HandleConnectedToServer
        /// falls back to a new server entry.
        /// </summary>
        private IStartOpenVpnTunnelParameters? parameters;
        /// <summary>
        /// Set only by HandleConnectedToServer and not cleared by StopVpn, so it keeps the last
        /// server after a disconnect.
        /// </summary>
        private ProvidedServer? connectedServer;
        private bool disposedValue;

        public OpenVpnTunnel(SdkConfiguration config, VpnProcessHandler processHandler, Quirk quirk, ILoggerFactory loggerFactory)
        {
            this.config = config;
            this.processHandler = processHandler;
            this.logger = loggerFactory.CreateLogger<OpenVpnTunnel>();
            this.dataHandler = new ManagementDataHandler(loggerFactory, quirk);
            this.managementClient = new ManagementTcpClient(loggerFactory.CreateLogger<ManagementTcpClient>(), dataHandler);

            // Attached once here for the tunnel's lifetime and detached in Dispose, so every start
            // reuses the same handlers.
            this.dataHandler.StateChanged += HandleStateChanged;
            this.dataHandler.ErrorOccurred += HandleErrorOccurred;
            this.dataHandler.TrafficChanged += HandleTrafficChanged;
            this.dataHandler.ConnectedToServer += HandleConnectedToServer;
        }

        public override string ProcessPath => config.OpenVpnExecutablePath;

        public override string? AdapterName => null;

        public override string? VpnServiceName => null;

        public override ISessionInfo GetSessionInfo() => sessionInfo;

        public override ProvidedServer? GetConnectedServerInfo() => connectedServer;

        public override string? GetConnectionLog()
        {
            // The log is read in full only when the last start asked for logging and the log file
            // exists; otherwise the result is null.
            return parameters?.EnableLogging == true && File.Exists(config.OpenVpnLogFilePath)
                ? File.ReadAllText(config.OpenVpnLogFilePath)
                : null;
        }

        /// <summary>
        /// A protected socket here is a plain IPv4 TCP socket; ReleaseProtectedSocket only disposes
        /// it.
        /// </summary>
        public override Socket CreateProtectedSocket() => new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public override void ReleaseProtectedSocket(Socket socket) => socket.Dispose();

        public override async Task StartVpn(IStartTunnelParameters startParameters, CancellationToken token)
        {
            // The cast throws InvalidCastException if parameters of another tunnel type are
            // passed.
            parameters = (IStartOpenVpnTunnelParameters)startParameters;
            // Reported before launch, while no adapter index is known yet.
            InvokeStateChanged(OperationalState.TunnelConnecting, (int)NetworkInterfaceIndex.Unknown);

            // Any protocol other than OpenVpnTcp is launched as UDP.
            var protocol = parameters.Protocol == Protocol.OpenVpnTcp ? "TCP" : "UDP";
            await processHandler.EnsureLaunchedAsync(
                config.OpenVpnExecutablePath,
                protocol,
                parameters.Credentials.Servers,
                parameters.UserName,
                parameters.Password,
                parameters.Certificate,
                parameters.EnableLogging,
                parameters.EnablePreventIpLeak,
                config.OpenVpnDataPath,
                config.OpenVpnAuthFilePath,
                config.OpenVpnCertificateFilePath,
                config.OpenVpnConfigFilePath,
                config.OpenVpnLogFilePath,
                config.OpenVpnLibcryptoLibraryPath,
                config.OpenVpnLibpkcsLibraryPath,
                config.OpenVpnLibsslLibraryPath,
                config.OpenVpnVcruntimeLibraryPath).ConfigureAwait(false);

            // openvpn.exe opens its management port shortly after start, so the connect is retried
            // until it answers, the process is gone or the time is up.
            var deadline = DateTime.UtcNow + ManagementConnectTimeout;
            while (true)
            {
                // Cancellation is checked before each attempt, and the delay below also ends early
                // on cancellation with an OperationCanceledException.
                token.ThrowIfCancellationRequested();
                try
                {
                    await managementClient.ConnectAsync().ConfigureAwait(false);
                    break;
                }
                catch (SocketException) when (processHandler.IsLaunched() && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(ManagementConnectRetryDelay, token).ConfigureAwait(false);
                }
                catch (SocketException ex)
                {
                    // Once the process has exited or the 30 seconds are over, the socket error
                    // ends startup as a process-start failure carrying the process id, if there is
                    // one.
                    throw new OpenVpnTunnelException(OperationalError.TunnelProcessStartFailed, "Cannot connect to the OpenVPN management interface.", processHandler.VpnProcess?.Id, ex);
                }
            }

            // State and byte-count events arrive only after these requests, so nothing is reported
            // from the management interface before this point.
            await managementClient.EnableStateNotificationAsync().ConfigureAwait(false);
            await managementClient.EnableByteTrafficNotificationAsync().ConfigureAwait(false);
        }

        public override Task StopVpn() => StopVpn(OperationalError.None, null);

        public override async Task StopVpn(OperationalError errorCode, string? errorMessage)
        {
            // Read before Stop, so the wait below applies to the process that was running when
            // StopVpn began.
            var process = processHandler.VpnProcess;
            processHandler.Stop();

            if (process is not null)
            {
                // After ten seconds the token cancels, WaitForExitAsync throws
                // OperationCanceledException, and ForceStop kills the process.
                using var timeout = new CancellationTokenSource(ProcessExitTimeout);
                try
                {
                    await process.WaitForExitAsync(timeout.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    logger.LogWarning("OpenVPN process did not exit in time, killing it.");
                    ForceStop();
                }
            }

            // The error event is raised only for a real error, and before the disconnected state,
            // so listeners see the error first.
            if (errorCode != OperationalError.None)
            {
                InvokeErrorOccurred(errorCode, errorMessage);
            }

            InvokeStateChanged(OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown, errorCode, errorMessage);
        }

        public override void ForceStop()
        {
            try
            {
                // Kill(true) ends the process and its child processes; a failure is logged instead
                // of thrown, so a stop never fails here.
                processHandler.VpnProcess?.Kill(true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "[ForceStop] failed for OpenVPN");
            }
        }

        protected override StateChangedEventArgs OnUpdateTunnelState()
        {
            var state = GetLastTunnelState();
            // When the tunnel counts as running but the process is gone, the state becomes Error.
            // A disconnect during TunnelConnecting is reported as DisconnectedBeforeConnected, and
            // one in any later state as TunnelExited.
            if (IsRunning && !processHandler.IsLaunched())
            {
                state = new StateChangedEventArgs(OperationalState.Error, (int)NetworkInterfaceIndex.Unknown,
                    TunnelState == OperationalState.TunnelConnecting ? OperationalError.DisconnectedBeforeConnected : OperationalError.TunnelExited, OpenVpnErrorExitMsg);
            }

            return state;
        }

        protected override void Dispose(bool disposing)
        {
            // disposedValue keeps the owned objects from being disposed twice; base.Dispose still
            // runs on every call.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The handlers are detached before the data handler is disposed, so no event
                    // reaches this tunnel during teardown.
                    dataHandler.StateChanged -= HandleStateChanged;
                    dataHandler.ErrorOccurred -= HandleErrorOccurred;
                    dataHandler.TrafficChanged -= HandleTrafficChanged;
                    dataHandler.ConnectedToServer -= HandleConnectedToServer;
                    managementClient.Dispose();
                    dataHandler.Dispose();
                    processHandler.Dispose();
                }

                disposedValue = true;
            }

            base.Dispose(disposing);
        }

        private void HandleStateChanged(object? sender, StateChangedEventArgs e)
        {
            InvokeStateChanged(e.State, e.TunnelAdapterIndex, e.Error, e.Message);
        }

        private void HandleErrorOccurred(object? sender, ErrorOccurredEventArgs e)
        {
            InvokeErrorOccurred(e);
        }

        private void HandleTrafficChanged(object? sender, TrafficCountersEventArgs e)
        {
            InvokeTrafficChanged(e);
        }

        private void HandleConnectedToServer(object? sender, ConnectedToServerEventArgs e)
        {
            // The server is looked up by IPv4 in the last start's server list. Without a match, or
            // without parameters, a new entry is built that uses the reported address for both
            // IPv4 and Address.
            connectedServer = parameters?.Credentials.Servers.FirstOrDefault(server => server.IPv4 == e.ServerAddress)
                ?? new ProvidedServer { IPv4 = e.ServerAddress, Address = e.ServerAddress };
        }
    }
}
