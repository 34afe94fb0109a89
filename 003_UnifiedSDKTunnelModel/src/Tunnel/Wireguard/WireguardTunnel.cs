/*
 * Runs a WireGuard tunnel as a Windows service. StartVpn either takes a ready configuration text
 * or gets a session from the backend by sending connect requests to every listed server at once,
 * then writes the configuration file, registers the service and starts one-shot timers.
 * CheckTunnelConnected polls every 100 ms until a network interface carrying the internal address
 * appears, then reports the tunnel connected, adds the bypass route and starts the watch loop.
 * ReadAdapterData reports traffic and checks the service each second, and UpdateRequest renews the
 * session at half its TTL. StopVpn can be reached from the caller, the watch loop, the connect
 * timeout or a stopped service; it tears the timers down, removes the service, ends the backend
 * session and reports the final state, and all of these share the mutable fields below from
 * thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Backend.UserApi;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common.Networking.Routing;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using static UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop.Win32;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Wireguard;
using UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;
using UnifiedSDK.Core.Model.Enums;
using CoreVpnRequest = UnifiedSDK.Core.RPC.Vpn.StartVpnRequest;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Configuration;
using UnifiedSDK.Tunnel.Model;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard
{
    /// <summary>
    /// Holds one connection at a time in its fields. A later StartVpn overwrites the timers,
    /// session and addresses, so each start is expected to be paired with a StopVpn.
    /// </summary>
    internal sealed class WireguardTunnel : TunnelBase
    {
        /// <summary>
        /// Reported by OnUpdateTunnelState when the service is found stopped or stopping while the
        /// tunnel is still marked running.
        /// </summary>
        private const string WireguardErrorExitMsg = "Wireguard service stopped unexpectedly";
        /// <summary>
        /// Used with DcnBlockedBw, both for an explicit TrafficExceed watch result and when
        /// CheckForTrafficExceedError finds no traffic left.
        /// </summary>
        private const string TrafficExceedErrorMessage = "Tunnel closed by remote server due to TrafficExceeded error.";

        private readonly ILogger<WireguardTunnel> logger;
        private readonly SdkConfiguration config;
        /// <summary>
        /// Loaded in the constructor and freed in Dispose whether or not disposing is true.
        /// </summary>
        private readonly SafeLoadLibrary tunnelLibrary;
        private readonly SafeLoadLibrary wireguardLibrary;
        private readonly BackendProvider backend;
        private readonly global::Backend.UserApi.Model.Network.IDnsResolver dnsResolver;
        private readonly BypassStaticRouteService bypassStaticRouteService;
        /// <summary>
        /// Each timer is one-shot (period infinite) and its callback re-arms it through Change;
        /// setting the field to null is how StopVpn tells running callbacks to stop re-arming.
        /// </summary>
        private Timer? updateTimer;
        private Timer? readDataTimer;
        private Timer? checkVpnStateTimer;
        /// <summary>
        /// Started when the service is added and stopped on connect; CheckTunnelConnected gives up
        /// once it shows more than 30 seconds while the tunnel is not connected.
        /// </summary>
        private readonly Stopwatch tunnelStateStopwatch = new Stopwatch();
        /// <summary>
        /// Set only in backend mode; with a static config it stays null, so no renewal, watch or
        /// disconnect request is ever sent.
        /// </summary>
        private WireguardSessionParams? session;
        /// <summary>
        /// Kept so CheckForTrafficExceedError can query the remaining traffic; cleared on stop and
        /// on failed start.
        /// </summary>
        private string? accessToken;
        /// <summary>
        /// Used by CheckTunnelConnected to find the tunnel adapter; cleared by StopVpn once
        /// connected.
        /// </summary>
        private string? internalIp;
        /// <summary>
        /// The server address that gets a bypass static route when routing via VPN is disabled.
        /// </summary>
        private string? remoteEndpointIp;
        private bool disposedValue;
        /// <summary>
        /// Set only by CheckTunnelConnected once the adapter is found; gates traffic reading,
        /// service checks and route removal.
        /// </summary>
        private bool isConnected;
        private Keypair? keys;
        /// <summary>
        /// Created on first GetSessionInfo call and then reused.
        /// </summary>
        private EmptySessionInfo? sessionInfo;
        /// <summary>
        /// Opened lazily by ProcessRingLogger and disposed by StopVpn, so the next start reopens
        /// it.
        /// </summary>
        private RingLogger? ringLogger;
        /// <summary>
        /// Also yields AdapterName; it is kept after stop so Dispose can delete the file.
        /// </summary>
        private string? configPath;
        private string? vpnServiceName;
        private string? ringLogPath;
        private ServiceConfiguration? serviceConfiguration;
        private bool enableRingLogger;
        /// <summary>
        /// -1 means no interface has been found yet.
        /// </summary>
        private int netInterfaceId = -1;
        private ProvidedServer? connectedServer;
        /// <summary>
        /// When false, traffic to the server endpoint is routed outside the tunnel through
        /// bypassStaticRouteService.
        /// </summary>
        private bool routeViaVpnEnabled;

        /// <summary>
        /// Loads both native libraries immediately and sets ringLogPath here, so Dispose can delete
        /// the log file even if StartVpn never ran.
        /// </summary>
        public WireguardTunnel(
            Firewall.Firewall firewall,
            SdkConfiguration config,
            BackendProvider backend,
            global::Backend.UserApi.Model.Network.IDnsResolver dnsResolver,
            BypassStaticRouteService bypassStaticRouteService,
            ILogger<WireguardTunnel> logger)
        {
            Firewall = firewall;
            this.logger = logger;
            this.backend = backend;
            this.dnsResolver = dnsResolver;
            this.config = config;
            this.ringLogPath = this.config.WireguardBinLogPath;
            this.wireguardLibrary = SafeLoadLibrary.LoadLibrary(config.WireguardLibraryPath, false);
            this.tunnelLibrary = SafeLoadLibrary.LoadLibrary(config.WireguardTunnelLibraryPath, false);
            this.bypassStaticRouteService = bypassStaticRouteService;
        }

        public Firewall.Firewall Firewall { get; private set; }
        public CoreVpnRequest? StartVpnRequest { get; private set; }

        public override string ProcessPath => config.WireguardExecutablePath;

        /// <summary>
        /// Derived from the config file name: an adapter named office gives a config path ending in
        /// office.conf and an AdapterName of office.
        /// </summary>
        public override string? AdapterName => configPath == null ? null : Path.GetFileNameWithoutExtension(configPath);

        public override string? VpnServiceName => this.vpnServiceName;

        /// <summary>
        /// Validates the parameters, picks the config path and service names, then takes either the
        /// static-config path or the backend path; on any failure other than cancellation it
        /// disposes the timers, forgets the session and deletes the config file before rethrowing.
        /// </summary>
        public override async Task StartVpn(IStartTunnelParameters config, CancellationToken token)
        {
            if (config is not IStartWireguardTunnelParameters parameters)
            {
                throw new ArgumentException("Tunnel parameters must implement 'IStartWireguardTunnelParameters' interface.", nameof(config));
            }

            token.ThrowIfCancellationRequested();
            // Clears any earlier error and reports connecting before any work, so listeners see
            // the new attempt even if it fails at once.
            InvokeErrorOccurred(OperationalError.None, null);
            InvokeStateChanged(OperationalState.TunnelConnecting, (int)NetworkInterfaceIndex.Unknown, OperationalError.None, null);

            this.enableRingLogger = parameters.EnableLogging;
            // Without an adapter name the configured default path is used; with adapter name
            // office the file is office.conf in the WireGuard data folder.
            this.configPath = string.IsNullOrEmpty(parameters.AdapterName)
                ? this.config.WireguardConfigPath
                : Path.Combine(this.config.WireguardDataPath, $"{parameters.AdapterName}.conf");
            this.accessToken = parameters.AccessToken;
            this.routeViaVpnEnabled = parameters.RouteViaVpnEnabled;

            logger.LogDebug("[StartVpn] Starting tunnel");
            this.ringLogPath = this.config.WireguardBinLogPath;

            // The default short name follows the adapter: adapter name office gives the service
            // name WireGuard$office, otherwise the configured service name is used.
            this.serviceConfiguration = parameters.ServiceConfiguration ?? new ServiceConfiguration
            {
                ShortName = string.IsNullOrEmpty(parameters.AdapterName)
                    ? this.config.WireguardServiceName
                    : $"WireGuard${parameters.AdapterName}",
                LongName = "WireGuard tunnel",
                Description = "WireGuard tunnel"
            };

            try
            {
                // Handle static config mode - use provided config directly
                if (!string.IsNullOrEmpty(parameters.Config))
                {
                    (internalIp, remoteEndpointIp) = ParseInternalIpAndEndpointIp(parameters.Config);
                    // The file is written before Service.Add, which is given the path rather than
                    // the text.
                    FileStorage.Save(configPath, parameters.Config);
                    logger.LogDebug("[StartVpn] Starting wireguard service");
                    token.ThrowIfCancellationRequested();
                    vpnServiceName = Service.Add(configPath, ProcessPath,
                        this.config.WireguardTunnelLibraryPath, serviceConfiguration);
                    // Restarted here so the 30-second connect timeout counts from service
                    // creation; the first state check runs after 100 ms and the first traffic read
                    // after 1 second.
                    tunnelStateStopwatch.Restart();
                    readDataTimer = new Timer(ReadAdapterData, null, TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
                    checkVpnStateTimer = new Timer(CheckTunnelConnected, null,
                        TimeSpan.FromMilliseconds(100), Timeout.InfiniteTimeSpan);
                    return;
                }

                // A fresh key pair is made on every start; the public half goes to the backend and
                // the private half only into the config file.
                keys = Keypair.Generate();
                // With bridge nodes only the first bridge host is resolved, otherwise every server
                // address; the returned value is not used here.
                await dnsResolver.ResolveAsync(
                    parameters.PersonalBridgeNodes?.Count > 0
                        ? new[] { parameters.PersonalBridgeNodes?[0].Host }
                        : parameters.Credentials.Servers.Select(x => x.Address),
                    false).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();

                (WireguardConnectParams? connectParameters, WireguardConnectResponse? connectResult) =
                    await GetConnectionParameters(parameters, keys.Public, token).ConfigureAwait(false);

                // Both are null when no server produced any response, including when every request
                // threw.
                if (connectResult == null || connectParameters == null)
                {
                    throw new TunnelException(OperationalError.Connect,
                        "Cannot send a CONNECT message", Protocol.Wireguard);
                }

                if (!connectResult.RequestSucceeded)
                {
                    // ProcessBackendError throws on every path, so control leaves through the
                    // catch below, which cleans up and rethrows.
                    ProcessBackendError(parameters, connectResult);
                    return;
                }

                // Throws unless exactly one listed server matches the final hop of the winning
                // request.
                connectedServer = GetServer(parameters.Credentials.Servers, connectParameters);
                remoteEndpointIp = connectResult.ConnectIP;
                internalIp = connectResult.InternalIP;
                // The server address is permitted in the killswitch before the service starts and
                // before the config file is written.
                this.Firewall.KillswitchModule.PermitAddress(IPAddress.Parse(connectResult.ConnectIP));
                this.session = CreateSession(connectParameters, connectResult);
                string wireguardConfig = GenerateNewConfig(connectResult, keys);
                FileStorage.Save(configPath, wireguardConfig);
                logger.LogDebug("[StartVpn] Starting wireguard service");
                token.ThrowIfCancellationRequested();
                vpnServiceName = Service.Add(configPath, ProcessPath,
                    this.config.WireguardTunnelLibraryPath, serviceConfiguration);
                tunnelStateStopwatch.Restart();
                // The session is renewed at half its lifetime: a TTL of 600 schedules the first
                // update after 300 seconds.
                updateTimer = new Timer(UpdateRequest, null, TimeSpan.FromSeconds(connectResult.TTL / 2), Timeout.InfiniteTimeSpan);
                readDataTimer = new Timer(ReadAdapterData, null, TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
                token.ThrowIfCancellationRequested();
                checkVpnStateTimer = new Timer(CheckTunnelConnected, null,
                    TimeSpan.FromMilliseconds(100), Timeout.InfiniteTimeSpan);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The timer fields are nulled before disposal so any callback already running sees
                // null and does not re-arm. The config file is deleted because it holds the
                // private key.
                session = null;
                accessToken = null;
                var localUpdateTimer = updateTimer;
                updateTimer = null;
                localUpdateTimer?.Dispose();
                var localReadDataTimer = readDataTimer;
                readDataTimer = null;
                localReadDataTimer?.Dispose();
                var localCheckVpnStateTimer = checkVpnStateTimer;
                checkVpnStateTimer = null;
                localCheckVpnStateTimer?.Dispose();
                try { File.Delete(configPath); }
                catch (Exception delException) { logger.LogWarning(delException, "[StartVpn] Cannot remove config file."); }

                // If cancellation was requested meanwhile, OperationCanceledException is thrown
                // instead of the original error.
                token.ThrowIfCancellationRequested();
                logger.LogError(ex, "[StartVpn] failed");
                // Rethrows the original exception with its stack trace kept.
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
        }

        private static readonly char[] NewLineSeparator = new[] { '\n' };

        /// <summary>
        /// Takes the first Address line and the first Endpoint line, checks that each value is an
        /// IP address, and throws InvalidConfiguration if either is malformed or absent.
        /// </summary>
        private static (string internalIp, string endpointIp) ParseInternalIpAndEndpointIp(string config)
        {
            string? internalIp = null;
            string? endpointIp = null;

            // Only '\n' splits the text; Trim then removes the '\r' left by CRLF line endings,
            // along with indentation.
            var lines = config.Split(NewLineSeparator, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim());

            foreach (var line in lines)
            {
                if (line.StartsWith("Address", StringComparison.Ordinal))
                {
                    var parts = line.Split('=');
                    if (parts.Length < 2)
                        throw new TunnelException(OperationalError.InvalidConfiguration,
                            "Configuration has empty Address property.", Protocol.Wireguard);
                    // The prefix length is dropped: an Address value of ip/24 yields ip.
                    internalIp = parts[1].Split('/')[0].Trim();
                    if (!IPAddress.TryParse(internalIp, out _))
                        throw new TunnelException(OperationalError.InvalidConfiguration,
                            $"Configuration has invalid Address property '{internalIp}'.", Protocol.Wireguard);
                }
                else if (line.StartsWith("Endpoint", StringComparison.Ordinal))
                {
                    var parts = line.Split('=');
                    if (parts.Length < 2)
                        throw new TunnelException(OperationalError.InvalidConfiguration,
                            "Configuration has empty Endpoint property.", Protocol.Wireguard);
                    // The port is dropped: an Endpoint value of ip:51820 yields ip.
                    endpointIp = parts[1].Split(':')[0].Trim();
                    if (!IPAddress.TryParse(endpointIp, out _))
                        throw new TunnelException(OperationalError.InvalidConfiguration,
                            $"Configuration has invalid Endpoint property '{endpointIp}'.", Protocol.Wireguard);
                }

                // Stops at the first pair found, so later Address or Endpoint lines are never
                // read.
                if (internalIp != null && endpointIp != null)
                    break;
            }

            if (internalIp == null)
                throw new TunnelException(OperationalError.InvalidConfiguration,
                    "Configuration has no Address property.", Protocol.Wireguard);
            if (endpointIp == null)
                throw new TunnelException(OperationalError.InvalidConfiguration,
                    "Configuration has no Endpoint property.", Protocol.Wireguard);

            return (internalIp, endpointIp);
        }


        public override Task StopVpn()
        {
            return StopVpn(OperationalError.None, null);
        }

        /// <summary>
        /// Runs on the thread pool and logs rather than propagates every exception. The order is
        /// timers first, then service removal, the Exited event, the backend disconnect, route
        /// removal, and last the state event.
        /// </summary>
        public override Task StopVpn(OperationalError error, string? errorMessage)
        {
            return Task.Run(() =>
            {
                try
                {
                    logger.LogDebug($"[StopVpn] called with error {error} and message '{errorMessage}'.");

                    // The fields are swapped to null before the timers are stopped, so callbacks
                    // already running see null and stop re-arming; Change(-1, -1) cancels pending
                    // fires before Dispose.
                    var tmpUpdateTimer = updateTimer;
                    var tmpReadDataTimer = readDataTimer;
                    var tmpCheckVpnStateTimer = checkVpnStateTimer;

                    updateTimer = null;
                    readDataTimer = null;
                    checkVpnStateTimer = null;

                    tmpUpdateTimer?.Change(-1, -1);
                    tmpReadDataTimer?.Change(-1, -1);
                    tmpCheckVpnStateTimer?.Change(-1, -1);
                    tmpUpdateTimer?.Dispose();
                    tmpReadDataTimer?.Dispose();
                    tmpCheckVpnStateTimer?.Dispose();

                    this.tunnelStateStopwatch.Reset();

                    logger.LogDebug("[StopVpn] Stop and Remove wireguard service.");
                    Service.Remove(this.serviceConfiguration!, waitForStop: true);
                    // Raised on its own task so listeners cannot delay the rest of the teardown;
                    // the error is passed as its integer value.
                    Task.Run(() => InvokeExited((int)error));

                    ringLogger?.Dispose();
                    ringLogger = null;

                    // The backend session is ended and the error reported whether or not
                    // CheckTunnelConnected has marked the tunnel connected; the route removal
                    // happens only after that.
                    if (session != null)
                    {
                        this.logger.LogDebug("[StopVpn] Send disconnect request.");
                        // Disconnect is async void, so this call returns at its first await and
                        // the request finishes in the background.
                        Disconnect(session);
                        session = null;
                        accessToken = null;
                    }

                    // The route is removed only when connected, because CheckTunnelConnected adds
                    // it only at that point.
                    if (this.isConnected)
                    {
                        isConnected = false;
                        internalIp = null;
                        netInterfaceId = -1;
                        if (!routeViaVpnEnabled)
                        {
                            bypassStaticRouteService.DeleteRoute(IPAddress.Parse(remoteEndpointIp!));
                        }
                        remoteEndpointIp = null;
                    }

                    // A stop with no error reports Disconnected; any other error raises
                    // ErrorOccurred first and then the Error state carrying the same message.
                    if (error == OperationalError.None)
                    {
                        InvokeStateChanged(OperationalState.TunnelDisconnected, (int)NetworkInterfaceIndex.Unknown,
                            OperationalError.None, null);
                        logger.LogDebug("[StopVpn] Tunnel disconnected");
                    }
                    else
                    {
                        InvokeErrorOccurred(error, errorMessage);
                        InvokeStateChanged(OperationalState.Error, (int)NetworkInterfaceIndex.Unknown, error, errorMessage);
                        logger.LogError($"[StopVpn] Tunnel disconnected with error: {error}");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "[StopVpn] failed");
                }
            });
        }

        public override ISessionInfo GetSessionInfo()
        {
            return this.sessionInfo ?? (this.sessionInfo = new EmptySessionInfo());
        }

        public override string? GetConnectionLog()
        {
            return null;
        }

        public override ProvidedServer? GetConnectedServerInfo()
        {
            return this.connectedServer;
        }

        /// <summary>
        /// Returns a new IPv4 TCP socket with no further setup; the caller owns it until
        /// ReleaseProtectedSocket disposes it.
        /// </summary>
        public override Socket CreateProtectedSocket()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            return socket;
        }

        public override void ReleaseProtectedSocket(Socket socket)
        {
            socket.Dispose();
        }

        public override void ForceStop()
        {
            // Any failure, such as a process that cannot be read or killed, is logged and not
            // rethrown.
            string? processName = null;
            try
            {
                processName = Path.GetFileNameWithoutExtension(this.ProcessPath);
                // Kills only the first process whose name matches the executable's file name, which
                // a process name gives without its extension.
                Process? proc = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase));
                
                proc?.Kill();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"[ForceStop] failed for process '{processName}'");
            }
        }

        /// <summary>
        /// Chooses the first hop and the rest of the chain. With bridge nodes B1, B2 and server S,
        /// the request goes to B1 with no access token and nodes [B2, S]. Without bridge nodes it
        /// goes to S with the access token and no node list.
        /// </summary>
        internal static WireguardConnectParams CreateConnectParameters(Uri uri, IStartWireguardTunnelParameters parameters, string publicKey)
        {
            var wgUri = parameters.PersonalBridgeNodes?.Count > 0
                ? parameters.PersonalBridgeNodes[0]
                : uri;

            string? accessToken = parameters.PersonalBridgeNodes?.Count > 0 ? null : parameters.AccessToken;
            string? login = parameters.Credentials.UserName;
            string? password = parameters.Credentials.UserPassword;
            string wireGuardPublicKey = publicKey;
            var nodes = parameters.PersonalBridgeNodes?.Count > 0
                ? new List<Uri>(parameters.PersonalBridgeNodes.Skip(1))
                { uri }
                : null;

            return new WireguardConnectParams(
                wgUri,
                accessToken,
                login,
                password,
                wireGuardPublicKey,
                nodes == null ? null : new ReadOnlyCollection<Uri>(nodes));
        }

        /// <summary>
        /// The base class is disposed first. Managed cleanup stops the tunnel synchronously,
        /// deletes the config and log files, and disposes the timers. The native libraries are
        /// freed on both the dispose and finalizer paths, and disposedValue makes a second call a
        /// no-op.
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
                        // Blocks until StopVpn has removed the service, which it does before the
                        // files are deleted.
                        StopVpn().GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "[StopVpn] failed.");
                    }

                    // We should remove the config file, that included key!!!
                    if (File.Exists(configPath))
                    {
                        try
                        {
                            File.Delete(configPath);
                        }
                        catch
                        {
                            try
                            {
                                // One retry after a second; a second failure is only logged, so
                                // the file can remain on disk.
                                Thread.Sleep(1000);
                                File.Delete(configPath);
                            }
                            catch (Exception ex)
                            {
                                logger.LogWarning(ex,
                                    $"Cannot remove wireguard configuration file '{configPath}'");
                            }
                        }
                    }

                    if (File.Exists(ringLogPath))
                    {
                        try
                        {
                            File.Delete(ringLogPath);
                        }
                        catch
                        {
                            // Two Wireguard instances can use same log file.
                            // The caught exception means log file is in use.
                            try
                            {
                                Thread.Sleep(1000);
                                File.Delete(ringLogPath);
                            }
                            catch (Exception ex)
                            {
                                logger.LogWarning(ex, $"Cannot remove wireguard log file '{ringLogPath}'");
                            }
                        }
                    }

                    // StopVpn has already nulled these fields, so they are normally null here.
                    updateTimer?.Dispose();
                    readDataTimer?.Dispose();
                    checkVpnStateTimer?.Dispose();
                }

                this.tunnelLibrary.Dispose();
                this.wireguardLibrary.Dispose();
                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Starts from the last state the base reported and replaces it with Error when the tunnel
        /// is running but its service is stopped or stopping. A tunnel still connecting gets
        /// ConnectionTimeout, and any other state gets TunnelExited. A failed query leaves state
        /// null and keeps the last state.
        /// </summary>
        protected override StateChangedEventArgs OnUpdateTunnelState()
        {
            StateChangedEventArgs stateArgs = GetLastTunnelState();
            if (this.serviceConfiguration!.ShortName != null)
            {
                ServiceControllerStatus? state = null;
                try
                {
                    if (OperatingSystem.IsWindows())
                    {
                        using (ServiceController serviceController = new ServiceController(this.serviceConfiguration.ShortName))
                        {
                            state = serviceController.Status;
                        }
                    }
                    else
                    {
                        IntPtr scm = UnsafeNativeMethods.OpenSCManager(null, null, ScmAccessRights.AllAccess);
                        IntPtr service = UnsafeNativeMethods.OpenService(scm, this.serviceConfiguration.ShortName, ServiceAccessRights.AllAccess);
                        ServiceStatus status = new ServiceStatus();
                        if (service != IntPtr.Zero && UnsafeNativeMethods.QueryServiceStatus(service, ref status))
                        {
                            // The ServiceControllerStatus values equal the Win32 service state
                            // codes, so the raw state maps directly.
                            state = (ServiceControllerStatus)status.DWCurrentState;
                        }
                        UnsafeNativeMethods.CloseServiceHandle(service);
                        UnsafeNativeMethods.CloseServiceHandle(scm);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.LogWarning(ex, "State check failed for the wireguard tunnel.");
                }

                if (this.IsRunning && state.HasValue && (state == ServiceControllerStatus.Stopped || state == ServiceControllerStatus.StopPending))
                {
                    stateArgs = new StateChangedEventArgs(OperationalState.Error, (int)NetworkInterfaceIndex.Unknown,
                        this.TunnelState == OperationalState.TunnelConnecting ? OperationalError.ConnectionTimeout : OperationalError.TunnelExited, WireguardErrorExitMsg);
                }
            }

            return stateArgs;
        }

        private static string GenerateNewConfig(WireguardConnectResponse response, Keypair keys)
        {
            return $@"
[Interface]
PrivateKey = {keys.Private}
Address = {response.InternalIP}/24
DNS = 8.8.8.8, 8.8.4.4

[Peer]
PublicKey = {response.ServerPublicKey}
Endpoint = {response.ConnectIP}:{response.ConnectPort}
AllowedIPs = 0.0.0.0/1, 128.0.0.0/1";
        }

        /// <summary>
        /// Keeps the first-hop server, credentials and session id that later update, watch and
        /// disconnect calls need.
        /// </summary>
        private static WireguardSessionParams CreateSession(WireguardConnectParams connectInfo, WireguardConnectResponse connectResult)
        {
            return new WireguardSessionParams(
                connectInfo.Server,
                connectInfo.AccessToken,
                connectInfo.UserName,
                connectInfo.Password,
                connectResult.SessionId);
        }

        private ProvidedServer GetServer(List<ProvidedServer> servers, WireguardConnectParams connectInfo)
        {
            string address = connectInfo.Server.Authority;
            // With bridge nodes the real server is the last entry in the chain, so it is looked up
            // by that host (and port, when its address names one) instead of the first hop.
            if (connectInfo.PersonalBridgeNodes?.Count > 0)
            {
                address = connectInfo.PersonalBridgeNodes.Last().Authority;
            }
            // Compares the server address as an exact string with the URI authority, which is the
            // host, or host:port when a non-default port was given.
            var filtered = servers.Where(s => s.Address == address).ToList();
            // Zero matches and duplicate matches both throw, so the caller never gets an ambiguous
            // server.
            if (filtered.Count != 1)
            {
                throw new TunnelException(OperationalError.Connect,
                    ErrorGetConnectedServerInfo, Protocol.Wireguard);
            }
            return filtered.First();
        }

        /// <summary>
        /// Exceptions, including those from the backend call, are logged here because an async void
        /// method cannot report them to its caller.
        /// </summary>
        private async void Disconnect(WireguardSessionParams session)
        {
            try
            {
                if (session != null)
                {
                    await this.backend.WireguardDisconnectAsync(session).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "WireguardDisconnectAsync failed.");
            }
        }

        /// <summary>
        /// Sends a connect request to every server at once and returns the first one that completes
        /// with HTTP 200. Requests that are still running when one succeeds are not cancelled, and
        /// their results are ignored. An empty server list makes Task.WhenAny throw
        /// ArgumentException.
        /// </summary>
        private async Task<(WireguardConnectParams? parameters, WireguardConnectResponse? response)> GetConnectionParameters(IStartWireguardTunnelParameters parameters, string publicKey, CancellationToken token)
        {
            if (string.IsNullOrEmpty(parameters.AccessToken))
            {
                throw new TunnelException(OperationalError.InvalidConfiguration, "Access token is not provided", Protocol.Wireguard);
            }

            List<Task<(WireguardConnectParams? parameters, WireguardConnectResponse? response)>> tasks = parameters.Credentials.Servers
                .Select(async server =>
                {
                    // Each server address is turned into an https URI, which
                    // CreateConnectParameters may swap for the first bridge node.
                    WireguardConnectParams connectParameters = CreateConnectParameters(new Uri($"https://{server.Address}"), parameters, publicKey);
                    WireguardConnectResponse? response = await backend
                        .WireguardConnectAsync(connectParameters, token)
                        .ConfigureAwait(false);
                    return (connectParameters, response);
                })
                .ToList();

            (WireguardConnectParams? parameters, WireguardConnectResponse? response)? first = null;
            while (true)
            {
                // Each pass waits for at least one task and then scans all tasks that have
                // completed. Example: servers A, B, C, where A answers 500, B throws and C answers
                // 200. A is kept as a fallback, B is dropped, and C is returned.
                await Task.WhenAny(tasks.ToArray()).ConfigureAwait(false);
                var completedTasks = tasks.Where(p => p.IsCompleted).ToList();
                Task<(WireguardConnectParams? parameters, WireguardConnectResponse? response)>? completedtask = null;
                foreach (var task in completedTasks)
                {
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        (WireguardConnectParams? parameters, WireguardConnectResponse? response) result = task.Result;

                        // A missing response, missing metadata or any status other than OK counts
                        // as a failure.
                        if ((result.response == null) || (result.response.Metadata == null) ||
                            (result.response.Metadata.StatusCode != System.Net.HttpStatusCode.OK))
                        {
                            // We got a failed connection response. Save it for a while only.
                            // If other nodes timed out, we'll have to use this one in spite of it failed.

                            if (result.response != null)
                            {
                                // Overwritten on each failed response, so the fallback is the last
                                // failure seen, not the first.
                                first = result;
                            }
                            tasks.Remove(task);
                        }
                        else
                        {
                            // If several completed tasks succeeded in one pass, the last one in
                            // list order wins.
                            completedtask = task;
                        }
                    }
                    else
                    {
                        // Failed to connect to a node (no response at all)
                        tasks.Remove(task);
                    }
                }

                if (completedtask == null && tasks.Count > 0)
                {
                    // All started tasks failed with error, but at least one connection task is still waiting for completion

                    continue;
                }

                if (completedtask != null)
                {
                    return completedtask.Result;
                }

                // Reached when no task succeeded and none is pending; returns the fallback
                // failure, or (null, null) when no server answered, which StartVpn turns into a
                // Connect error.
                return (first?.parameters, first?.response);
            }
        }

        /// <summary>
        /// Timer callback that renews the session. A failed or thrown renewal retries after 30
        /// seconds, and success schedules the next renewal at half the new TTL. The empty catch
        /// absorbs errors from Change, such as a timer disposed between the null check and the
        /// call.
        /// </summary>
        private async void UpdateRequest(object? state)
        {
            if (backend == null || session == null)
            {
                // The call is useless
                return;
            }

            WireguardUpdateResponse? result = null;
            try
            {
                result = await backend.WireguardUpdateAsync(session).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "[UpdateRequest] failed");
            }

            try
            {
                if (result == null || !result.RequestSucceeded)
                {
                    logger.LogWarning("WireguardUpdate request failed. Scheduling next update attempt in 30 seconds.");
                    updateTimer?.Change(TimeSpan.FromSeconds(30), Timeout.InfiniteTimeSpan);
                }
                else
                {
                    updateTimer?.Change(TimeSpan.FromSeconds(result.TTL / 2), Timeout.InfiniteTimeSpan);
                }
            }
            catch { }
        }

        /// <summary>
        /// Repeats the watch call for as long as session is set, and StopVpn clears session, so the
        /// loop ends after the current call returns. A thrown call leaves watchResult null and the
        /// loop calls again at once. Ok keeps watching. InternalServerError ends only the loop and
        /// leaves the tunnel up. Every other result stops the tunnel.
        /// </summary>
        private async void WatchRequestLongPolling()
        {
            while (backend != null && session != null)
            {
                WireguardWatchResponse? watchResult = null;
                try
                {
                    watchResult = await backend.WireguardWatchAsync(
                        new WireguardWatchParams(session.Server, session.SessionId)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "[WireguardWatchAsync] failed.");
                }

                if (watchResult != null)
                {
                    ResponseResult result = watchResult.Result.ToCore();

                    switch (result)
                    {
                        case ResponseResult.Ok:
                            break;
                        case ResponseResult.InternalServerError:
                            logger.LogWarning("WireguardWatch returned InternalServerError. Stopping WireguardWatchLongPolling.");
                            return;
                        case ResponseResult.TrafficExceed:
                            logger.LogError($"WireguardWatch returned error {result}. Stopping WireguardWatchLongPolling and tunnel.");
                            InvokeErrorOccurred(OperationalError.DcnBlockedBw, TrafficExceedErrorMessage);
                            // StopVpn is awaited synchronously; it also raises ErrorOccurred and
                            // the Error state, and it clears session.
                            StopVpn(OperationalError.DcnBlockedBw, TrafficExceedErrorMessage).GetAwaiter().GetResult();

                            return;
                        default:
                            logger.LogError($"WireguardWatch returned error {result}. Stopping WireguardWatchLongPolling and tunnel.");
                            // Results other than an explicit TrafficExceed are checked against the
                            // remaining traffic to tell a used-up quota from a broken tunnel.
                            OperationalError operationalError = CheckForTrafficExceedError(result);
                            string errorMessage = operationalError == OperationalError.DcnBlockedBw
                                ? TrafficExceedErrorMessage
                                : $"Tunnel closed due to {result} error.";
                            InvokeErrorOccurred(operationalError, errorMessage);
                            StopVpn(operationalError, errorMessage).GetAwaiter().GetResult();

                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to TunnelBroken and queries the remaining traffic synchronously. A reply of Ok
        /// with TrafficRemaining -1 or 0 gives DcnBlockedBw, while 500 gives TunnelBroken. A failed
        /// or non-Ok query also gives TunnelBroken.
        /// </summary>
        private OperationalError CheckForTrafficExceedError(ResponseResult watchResult)
        {
            OperationalError result = OperationalError.TunnelBroken;

            // If backend is null, there is no chance for traffic exceed error
            // If accessToken is null - there is no way to validate it
            if (backend == null || accessToken == null)
            {
                return result;
            }

            try
            {
                GetRemainingTrafficRequest request = new GetRemainingTrafficRequest
                {
                    AccessToken = accessToken,
                };
                GetRemainingTrafficResponse response = backend.GetRemainingTraffic(request);

                if (response.Result == ResponseResult.Ok)
                {
                    // Currently, there is no good check for traffic exceed, but
                    // when we receive -1 in TrafficRemaining, most likely
                    // we cannot access the server because it is out of traffic
                    result = response.TrafficRemaining <= 0L ? OperationalError.DcnBlockedBw : OperationalError.TunnelBroken;
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "[GetRemainingTraffic] failed.");
            }

            return result;
        }

        /// <summary>
        /// Timer callback. Until the tunnel is connected it only re-arms every second. After that
        /// it pauses the timer, forwards ring-log lines, checks the service, reports the summed
        /// peer byte counters and re-arms. A null readDataTimer makes every Change a no-op, which
        /// ends the polling.
        /// </summary>
        private void ReadAdapterData(object? state)
        {
            if (!isConnected || readDataTimer == null)
            {
                readDataTimer?.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
                return;
            }

            // Pausing first keeps a slow pass from overlapping the next one.
            readDataTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            logger.LogDebug("[ReadAdapterData] Started.");

            if (enableRingLogger)
                ProcessRingLogger();

            string shortName = this.serviceConfiguration!.ShortName!;

            // May call StopVpn, which nulls readDataTimer; the re-arm at the end then does nothing
            // and polling ends.
            CheckWireguardServiceStatus(shortName);

            Adapter? adapter = null;
            try
            {
                // A failed adapter lookup only skips the traffic report for this pass.
                adapter = Service.GetAdapter(this.configPath!);
            }
            catch
            {
                // No WG adapter available.
            }

            if (adapter != null)
            {
                try
                {
                    long totalRecevedBytesCount = 0;
                    long totalSentBytesCount = 0;

                    Interface wgInterface = adapter.GetConfiguration();
                    if (wgInterface.Peers != null)
                    {
                        foreach (var peer in wgInterface.Peers)
                        {
                            // The per-peer totals are summed, so the event carries totals since
                            // the adapter came up, not deltas.
                            totalRecevedBytesCount += (long)peer.RxBytes;
                            totalSentBytesCount += (long)peer.TxBytes;
                        }
                    }

                    InvokeTrafficChanged(new TrafficCounters
                    {
                        Rx = totalRecevedBytesCount,
                        Tx = totalSentBytesCount
                    });
                }
                catch
                {
                    try { readDataTimer?.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan); } catch { }
                }
            }

            try { readDataTimer?.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan); } catch { }
        }

        /// <summary>
        /// Opens the service manager and the tunnel service. A missing service while connected
        /// stops the tunnel with a Connect error. A stopped service while connected stops the
        /// tunnel and then tries to disable the adapter through WMI if it is still up. Failing to
        /// open the manager only skips the check.
        /// </summary>
        private void CheckWireguardServiceStatus(string shortName)
        {
#pragma warning disable SYSLIB1054
            IntPtr hSCM;
            try
            {
                hSCM = UnsafeNativeMethods.OpenSCManager(null, null, ScmAccessRights.AllAccess);
                if (hSCM == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            catch (Exception ex)
            {
                // We cannot get service status, just ignore it.
                logger.LogError(ex, "OpenSCManager failed. Service status validation will be ignored.");
                return;
            }

            logger.LogDebug("[ReadAdapterData] Checking wireguard service.");

            // Both handles are closed on every path: this branch closes the manager itself, and
            // the finally below closes both once the service was opened.
            IntPtr hService = UnsafeNativeMethods.OpenService(hSCM, shortName, ServiceAccessRights.AllAccess);
            if (hService == IntPtr.Zero)
            {
                UnsafeNativeMethods.CloseServiceHandle(hSCM);
                logger.LogDebug("[ReadAdapterData] Wireguard service does not exist.");
                if (isConnected)
                {
                    StopVpn(OperationalError.Connect, $"Service '{shortName}' is stopped.").GetAwaiter().GetResult();
                    return;
                }
                else
                {
                    try { readDataTimer?.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan); } catch { }
                    return;
                }
            }
#pragma warning restore SYSLIB1054

            try
            {
                ServiceStatus status = new ServiceStatus();
#pragma warning disable SYSLIB1054 // Use 'DllImportAttribute' instead of 'LibraryImportAttribute' to generate P/Invoke marshalling code at compile time
                if (UnsafeNativeMethods.QueryServiceStatus(hService, ref status))
                {
                    logger.LogDebug($"[ReadAdapterData] Wireguard service state: {status.DWCurrentState}.");

                    if (status.DWCurrentState == ServiceState.Stopped && isConnected)
                    {
                        // Captured before StopVpn, which resets netInterfaceId to -1.
                        int netIfId = this.netInterfaceId;
                        StopVpn(OperationalError.Connect, $"Service '{shortName}' is stopped.").GetAwaiter()
                            .GetResult();
                        if (netIfId != -1 && NetworkInterfaceCatalog.TryGetNetworkInterface((NetworkInterfaceIndex)netIfId, out var ni) && ni != null && ni.OperationalStatus == OperationalStatus.Up)
                        {
                            try
                            {
#pragma warning disable CA1416
                                // Finds the adapter by the interface GUID and invokes its disable
                                // method; errors are logged, and the method returns either way.
                                using (var ms =
                                       new ManagementObjectSearcher($"SELECT * FROM Win32_NetworkAdapter WHERE GUID='{ni.Id}'"))
                                {
                                    var mms = ms.Get();
                                    var ma = mms.OfType<ManagementObject>().FirstOrDefault();
                                    ma.InvokeMethod("disable", Array.Empty<object>());
                                }
#pragma warning restore CA1416

                                return;
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, $"Cannot disable adapter {ni.Id}");
                            }
                        }
                        return;
                    }
                }
#pragma warning restore SYSLIB1054 // Use 'DllImportAttribute' instead of 'LibraryImportAttribute' to generate P/Invoke marshalling code at compile time
            }
            finally
            {
                UnsafeNativeMethods.CloseServiceHandle(hService);
                UnsafeNativeMethods.CloseServiceHandle(hSCM);
            }
        }

        /// <summary>
        /// Opens the ring log at ringLogPath on first use, then writes each message it returns to
        /// the debug log. Read errors are logged at debug level and otherwise ignored.
        /// </summary>
        private void ProcessRingLogger()
        {
            try
            {
                if (ringLogger == null)
                {
                    ringLogger = new RingLogger(this.ringLogPath!);
                }

                var messages = ringLogger.ReadLogFromMappedFile();

                foreach (var message in messages)
                {
                    logger.LogDebug("Wireguard log: " + message);
                }
            }
            catch (Exception ex)
            {
                // We failed to read Wireguard ring buffer log, not a big deal, just log and continue.
                logger.LogDebug(ex, "Cannot read Wireguard log.bin file");
                return;
            }
        }

        /// <summary>
        /// Timer callback polling every 100 ms. After 30 seconds without a connected state it stops
        /// the tunnel with a Connect error. Once internalIp parses and an interface holding it
        /// exists, it records the interface, reports connected, adds the bypass route and starts
        /// the watch loop, and the timer is no longer re-armed.
        /// </summary>
        private void CheckTunnelConnected(object? state)
        {
            if (checkVpnStateTimer == null)
            {
                return;
            }

            // Paused while the check runs, so slow checks do not overlap.
            checkVpnStateTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            this.logger.LogDebug("[CheckTunnelConnected] Started.");

            // Try to connect within 30 seconds.
            if (TunnelState != OperationalState.TunnelConnected && tunnelStateStopwatch.Elapsed > TimeSpan.FromSeconds(30))
            {
                if (enableRingLogger)
                    ProcessRingLogger();
                StopVpn(OperationalError.Connect, "Connection timeout.").GetAwaiter()
                    .GetResult();
                return;
            }

            // After StopVpn clears internalIp, the parse fails and the re-arm below does nothing
            // because the timer field is null.
            if (IPAddress.TryParse(this.internalIp, out IPAddress? ip) &&
                NetworkInterfaceCatalog.TryGetNetworkInterface(ip, out var ni))
            {
                isConnected = true;
                logger.LogDebug("[CheckTunnelConnected] Tunnel connected");
                netInterfaceId = ni!.Index;

                InvokeStateChanged(OperationalState.TunnelConnected, this.netInterfaceId,
                    OperationalError.None,
                    null);
                tunnelStateStopwatch.Stop();
                // The route is added before the watch loop starts, and StopVpn removes it only
                // while isConnected is true.
                if (!routeViaVpnEnabled)
                {
                    bypassStaticRouteService.AddRoute(IPAddress.Parse(remoteEndpointIp!));
                }
                // The watch loop runs on the thread pool and its task is discarded; it ends when
                // session becomes null.
                _ = Task.Run(WatchRequestLongPolling);

                return;
            }

            try { checkVpnStateTimer?.Change(TimeSpan.FromMilliseconds(100), Timeout.InfiniteTimeSpan); } catch { }
        }

        /// <summary>
        /// Throws on every path. With bridge nodes, the JSON error's Result is matched
        /// case-insensitively: forbidden gives PersonalBridgeForbidden with the node's Error text,
        /// while an unlisted value gives PersonalBridgeUnknownError with the raw text. A parse
        /// failure or a missing raw error also gives PersonalBridgeUnknownError. Without bridge
        /// nodes the result is a TunnelException with the raw error or a generic message.
        /// </summary>
        private void ProcessBackendError(IStartWireguardTunnelParameters parameters, WireguardConnectResponse connectResult)
        {
            if (parameters.PersonalBridgeNodes?.Count > 0)
            {
                // A personal node error
                if (connectResult.Metadata?.RawError != null)
                {
                    try
                    {
                        var nodeErrorData = JsonHelper.DeserializeObject<NodeError>(connectResult.Metadata.RawError);
                        OperationalError error = nodeErrorData!.Result?.ToUpperInvariant() switch
                        {
                            "BAD_REQUEST" => OperationalError.PersonalBridgeBadRequest,
                            "FORBIDDEN" => OperationalError.PersonalBridgeForbidden,
                            "INTERNAL_SERVER_ERROR" => OperationalError.PersonalBridgeInternalServerError,
                            "NEXT_HOP_UNAVAILABLE" => OperationalError.PersonalBridgeNextHopUnavailable,
                            "NOT_AN_EXIT_NODE" => OperationalError.PersonalBridgeNotAnExitNode,
                            "TOO_MANY_HOPS" => OperationalError.PersonalBridgeTooManyHops,
                            "HOP_NOT_ALLOWED" => OperationalError.PersonalBridgeHopNotAllowed,
                            "SESSION_NOT_FOUND" => OperationalError.PersonalBridgeSessionNotFound,
                            _ => OperationalError.PersonalBridgeUnknownError,
                        };

                        // Known codes use the node's own error text; unknown codes keep the whole
                        // raw response, so nothing is lost.
                        string errorMessage = error != OperationalError.PersonalBridgeUnknownError ? nodeErrorData.Error : connectResult.Metadata.RawError;

                        throw new PersonalBridgeException(error, errorMessage ?? "Cannot send a CONNECT message");
                    }
                    catch (PersonalBridgeException)
                    {
                        // Rethrown as is, so the general catch below does not wrap the mapped
                        // error again.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogError(ex, $"Cannot send a CONNECT message to the VPNLite server with response {connectResult.Metadata.StatusCode} '{connectResult.Metadata.RawError}'.");
                        throw new PersonalBridgeException(OperationalError.PersonalBridgeUnknownError, connectResult.Metadata?.RawError ?? "Cannot send a CONNECT message");
                    }
                }

                throw new PersonalBridgeException(OperationalError.PersonalBridgeUnknownError, "Cannot send a CONNECT message");
            }
            throw new TunnelException(OperationalError.Connect,
                connectResult.Metadata?.RawError ?? "Cannot send a CONNECT message", Protocol.Wireguard);
        }
    }
}
