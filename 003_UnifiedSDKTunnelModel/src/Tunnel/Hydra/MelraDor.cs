/*
 * Runs the tunnel executable as a child process and drives it over COM. Launch checks the
 * executable and libraries, builds the command line and starts the process with a randomly named
 * manual-reset event. StartAsync waits for that event or for the process to exit, finds the
 * process's control object in the Running Object Table, registers this instance as its callback
 * controller, configures it through InitializeHost and calls Start. Calls back from the process
 * arrive through the ITunnelController methods and are raised again as .NET events, while this
 * class's own handlers keep TunnelState and TunnelError current. Later RPC calls read the stored
 * rpcObj inside an activation scope from Context, and the Exhausted task completes with the exit
 * code and clears the process handle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation.ExtProc.Hydra.ComTypes;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Events;
using Socket = System.Net.Sockets.Socket;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.ConfigurationManager;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Interop;
using HRESULT = UnifiedSDK.Tunnel.Model.Interop.HRESULT;
using ProcessHandle = UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Interop.ProcessHandle;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra
{
    /// <summary>
    /// Exposes the main Hydra library API via COM interface.
    /// </summary>
    /// <seealso cref="System.Runtime.InteropServices.StandardOleMarshalObject" />
    /// <seealso cref="Foundation.ExtProc.Hydra.ComTypes.ITunnelController" />
    /// <seealso cref="System.IDisposable" />
    internal sealed class MelraDor : StandardOleMarshalObject, ITunnelController, IDisposable
    {
        #region ITunnelController interface implementation

        /// <summary>
        /// Raised from NotifyState. The constructor subscribes StateChangedInternal first, so
        /// TunnelState is already updated when handlers added later run.
        /// </summary>
        public event EventHandler<StateChangedEventArgs>? StateChanged;
        /// <summary>
        /// Raised from NotifyError, and from NotifyState when it fails. ErrorOccurredInternal is
        /// subscribed first, so TunnelError and TunnelErrorMessage are set before outside handlers
        /// run.
        /// </summary>
        public event EventHandler<ErrorOccurredEventArgs>? ErrorOccurred;
        public event EventHandler? Fin;
        /// <summary>
        /// Raised when the process reports its exit code through NotifyExit. Exited, by contrast,
        /// is raised by AsyncWaitForProcessExit only after the process handle is signalled.
        /// </summary>
        public event EventHandler<ProcessExitEventArgs>? Exiting;
        public event EventHandler<ProcessExitEventArgs>? Exited;
        public event EventHandler<ValueEventArgs<SocketInfo>>? SocketCreated;
        public event EventHandler<ValueEventArgs<SocketInfo>>? SocketClosed;
        public event EventHandler<TrafficCountersEventArgs>? TrafficChanged;
        public event EventHandler<ValueEventArgs<long>>? FireshieldDomainBlocked;
        public event EventHandler<ValueEventArgs<HydraUnsafeBlockedResource>>? FireshieldUnsafeResourceBlocked;

        /// <summary>
        /// Written only by StateChangedInternal, so it reflects the last forwarded state and not
        /// every report from the process.
        /// </summary>
        public OperationalState TunnelState { get; private set; }

        public OperationalError TunnelError { get; private set; }

        /// <summary>
        /// Stays null until the first error is raised. It holds a fixed text for process-reported
        /// errors and the exception message for TunnelException failures.
        /// </summary>
        public string? TunnelErrorMessage { get; private set; }

        /// <summary>
        /// Starts as DefaultAdapterName. InitializeHost replaces it with the adapter name from the
        /// optional adapter configuration, if one is given.
        /// </summary>
        internal string AdapterName { get; private set; } = DefaultAdapterName;

        /// <summary>
        /// Callback from the tunnel process. It attaches the virtual adapter index, filters
        /// reports, and turns any failure into an ErrorOccurred event instead of throwing back
        /// across COM.
        /// </summary>
        void ITunnelController.NotifyState(TunnelState state)
        {
            try
            {
                // Before InitializeHost has stored NetworkDeviceInfo, or after the process has
                // exited and it was cleared, the index stays at the Unknown value.
                var tunnelAdapterIndex = NetworkInterfaceIndex.Unknown.Index;

                if (NetworkDeviceInfo.HasValue)
                {
                    // Convert.ToInt32 throws OverflowException if the value doesn't fit in an int.
                    // The general catch below then reports TunnelBroken.
                    tunnelAdapterIndex =
                        Convert.ToInt32(NetworkDeviceInfo.Value.VirtualAdapterIndex);
                }


                // A report carrying the zero value of TunnelState is dropped while the current
                // state isn't TunnelIdle and no error is recorded. If an error is recorded, the
                // next check suppresses it anyway.
                if (TunnelState != OperationalState.TunnelIdle && state == 0 &&
                    TunnelError == OperationalError.None)
                {
                    // Ignore: state cleanup^
                    return;
                }

                // Once ErrorOccurredInternal has recorded an error, no later state change is
                // forwarded. Nothing in this class resets TunnelError to None.
                if (TunnelError == OperationalError.None)
                {
                    StateChanged?.Invoke(this, new StateChangedEventArgs(state.ToCore(),
                        tunnelAdapterIndex));
                }
            }
            catch (TunnelException exception)
            {
                // TunnelException keeps its own error code and message in the raised event.
                logger.LogError(exception, "Failed process connection state changed");

                ErrorOccurred?.Invoke(this,
                    new ErrorOccurredEventArgs(exception.Error, exception.Message));
            }
            catch (Exception exception)
            {
                // Any other failure, including an overflow of the adapter index, is reported under
                // the generic TunnelBroken error with a fixed message.
                logger.LogError(exception, "Failed process connection state changed");
                ErrorOccurred?.Invoke(this,
                    new ErrorOccurredEventArgs(OperationalError.TunnelBroken, "Tunnel broken."));
            }
        }

        /// <summary>
        /// Each error from the process is converted with ToCore and sent with the fixed text "Hydra
        /// error.". Recording it through ErrorOccurredInternal also silences later state events.
        /// </summary>
        void ITunnelController.NotifyError(TunnelError error)
        {
            ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs(
                error.ToCore(), "Hydra error."));
        }

        void ITunnelController.NotifyFin()
        {
            Fin?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only passes the exit code on. The process may still be running at this point, so the
        /// Exhausted task is what tells when it has actually ended.
        /// </summary>
        void ITunnelController.NotifyExit(int exitCode)
        {
            Exiting?.Invoke(this, new ProcessExitEventArgs(exitCode));
        }

        /// <summary>
        /// sockAddr is a raw socket address from the process. Only one address arrives, so the
        /// other endpoint is filled with SocketInfo.AnyEndPoint.
        /// </summary>
        void ITunnelController.AuditSocketCreate(byte[] sockAddr, byte protocol)
        {
            try
            {
                var protocolAddress = IPEndPointExtensions.CreateFromBytes(sockAddr);
                var protocolType = (ProtocolType)protocol;
                var socket = new SocketInfo(protocolAddress, SocketInfo.AnyEndPoint, protocolType);

                SocketCreated?.Invoke(this, new ValueEventArgs<SocketInfo>(socket));
            }
            catch (Exception exception)
            {
                // A parse failure is only logged at debug level and no event is raised. The bytes
                // are logged as Base64 because they could not be turned into an endpoint.
                logger.LogDebug(exception,
                    $"[AuditSocketCreate] failed. Protocol: {protocol}, Address: \"{Convert.ToBase64String(sockAddr)}\".");
            }
        }

        /// <summary>
        /// Mirror of AuditSocketCreate for a closed socket. It builds the same SocketInfo and
        /// raises SocketClosed instead.
        /// </summary>
        void ITunnelController.AuditSocketClose(byte[] sockAddr, byte protocol)
        {
            try
            {
                var protocolAddress = IPEndPointExtensions.CreateFromBytes(sockAddr);
                var protocolType = (ProtocolType)protocol;
                var socket = new SocketInfo(protocolAddress, SocketInfo.AnyEndPoint, protocolType);

                SocketClosed?.Invoke(this, new ValueEventArgs<SocketInfo>(socket));
            }
            catch (Exception exception)
            {
                logger.LogDebug(exception,
                    $"[AuditSocketClose] failed. Protocol: {protocol}, Address: \"{Convert.ToBase64String(sockAddr)}\".");
            }
        }

        void ITunnelController.AuditTraffic(TRAFFIC_COUNTERS counters)
        {
            // Each 64-bit counter arrives as two 32-bit halves. For example, RxHi = 1 and RxLo = 5
            // give (1 << 32) | 5 = 4294967301 bytes.
            var adverageCounters = new TrafficCounters
            {
                Rx = (long)counters.RxHi << 32 | counters.RxLo, // Hi:Lo
                Tx = (long)counters.TxHi << 32 | counters.TxLo // Hi:Lo
            };

            TrafficChanged?.Invoke(this, new TrafficCountersEventArgs(adverageCounters));
        }

        /// <summary>
        /// The unsigned 32-bit count is widened to long for the shared ValueEventArgs type, so no
        /// value is lost.
        /// </summary>
        void ITunnelController.FireshieldDomainBlocked(uint domainsBlockedCount)
        {
            FireshieldDomainBlocked?.Invoke(this,
                new ValueEventArgs<long>(domainsBlockedCount));
        }

        void ITunnelController.FireshieldUnsafeResource(UNSAFE_BLOCKED_RESOURCE unsafeResource)
        {
            // Copies the native record field by field into a managed object. The n_custom_labels
            // and n_sources counts travel alongside the arrays they describe.
            var resource = new HydraUnsafeBlockedResource
            {
                Resource = unsafeResource.resource,
                CategoryLabel = unsafeResource.category_label,
                Sources = unsafeResource.sources,
                CustomLabels = unsafeResource.custom_labels,
                Proto = unsafeResource.proto,
                Action = unsafeResource.action,
                CategoryId = unsafeResource.category_id,
                CustomLabelsLength = unsafeResource.n_custom_labels,
                SourcesLength = unsafeResource.n_sources,
                Port = unsafeResource.port,
                Type = unsafeResource.type
            };

            FireshieldUnsafeResourceBlocked?.Invoke(this,
                new ValueEventArgs<HydraUnsafeBlockedResource>(resource));
        }

        /// <summary>
        /// Subscribed in the constructor before any outside handler. It also stores the adapter
        /// index carried with the event.
        /// </summary>
        private void StateChangedInternal(object? sender, StateChangedEventArgs e)
        {
            TunnelState = e.State;
            tunnelAdapterIndex = e.TunnelAdapterIndex;
        }

        /// <summary>
        /// Records the error that NotifyState checks, which turns off further state forwarding.
        /// </summary>
        private void ErrorOccurredInternal(object? sender, ErrorOccurredEventArgs e)
        {
            TunnelError = e.Error;
            TunnelErrorMessage = e.Message;
        }

        #endregion

        /// <summary>
        /// Guards the lazy creation of context in the Context getter, so concurrent first callers
        /// share one instance.
        /// </summary>
        private readonly object contextLock = new();

        /// <summary>
        /// Maps the managed socket handle made in CreateProtectedSocket to the handle value the
        /// process returned. ReleaseProtectedSocket needs that value to give the socket back.
        /// </summary>
        private readonly ConcurrentDictionary<IntPtr, uint> protectedSocketsMap = new();
        /// <summary>
        /// Upper bound StartAsync waits for the process to signal the ready event before it gives
        /// up with ExtProcException.
        /// </summary>
        private readonly TimeSpan rpcReadyTimeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Own handlers are subscribed here, before any outside code can subscribe, so state and
        /// error properties are updated ahead of outside handlers.
        /// </summary>
        public MelraDor(SdkConfiguration config,
            NetworkInterfaceConfigurationManager networkInterfaceConfigurationManager,
            ILogger<MelraDor> logger)
        {
            this.logger = logger;
            this.config = config;
            this.networkInterfaceConfigurationManager = networkInterfaceConfigurationManager;
            StateChanged += StateChangedInternal;
            ErrorOccurred += ErrorOccurredInternal;
        }

        #region private members

        /// <summary>
        /// Used for AdapterName when the optional adapter configuration gives no name.
        /// </summary>
        private const string DefaultAdapterName = "Unified Wintun";

        /// <summary>
        /// Passed to InitNetworkDevice together with NetDeviceType.WinTun when the network device
        /// is created.
        /// </summary>
        private static readonly string[] VTHint = { "wintun" };

        /// <summary>
        /// One static job object shared by every instance. StartAsync assigns each launched process
        /// to it, and it is created through KillProcessesOnClose.
        /// </summary>
        private static readonly JobObjectWaitHandle JobObject =
            JobObjectWaitHandle.Create().KillProcessesOnClose();

        /// <summary>
        /// Creates random event name using <see cref="RandomNumberGenerator"/>
        /// (or <see cref="Guid.NewGuid"/> if the generator is not available).
        /// </summary>
        /// <remarks>This does not guarantee uniqueness of the value. To handle potentially
        /// non-unique values refuse to use already registered name.</remarks>
        /// <returns>Random event name.</returns>
        private static string CreateRandomEventName()
        {
            // Eight bytes from the current tick count only set the buffer length. When the
            // generator works, all eight are overwritten with random bytes.
            byte[] eventName = BitConverter.GetBytes(DateTime.Now.Ticks);

            // try to randomize this time based name (based on the first 8 bytes)
            try
            {
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                {
                    // GetBytes fills the whole 8-byte array, so the returned name is 16 hex
                    // characters.
                    random.GetBytes(eventName);
                }
            }
            catch
            {
                // There may either not exist random number generator,
                // fallback to use Guid.NewGuid().
                var uuid = Guid.NewGuid();
                // The "N" format gives 32 hex digits without hyphens. That is a different length
                // from the 16-character normal path.
                return uuid.ToString("N", CultureInfo.InvariantCulture).ToUpperInvariant();
            }

            // return hex representation of the event name to be given to the Hydra.
            var hexTypeName =
                BitConverter.ToString(eventName).Replace("-", string.Empty, StringComparison.Ordinal);
            // BitConverter.ToString gives pairs like "3F-A0-…". With the hyphens removed, eight
            // bytes become 16 upper-case hex characters.
            return hexTypeName.ToUpperInvariant();
        }

        /// <summary>
        /// <para>Builds the initialization parameters for the <see cref="MelraDor"/> tunnel
        /// process:</para>
        /// <list type="bullet">
        /// <item><c>--rdy</c> <see cref="string"/> Wait Handle event name (in this case event name only)</item>
        /// <item><c>--parent-path</c> Current running process path (e.g. C:\Program Files\Unified Client\Client.exe)</item>
        /// <item><c>--wintun-path</c> Wintun library path (e.g. C:\Program Files\Unified Client\Libraries\wintun.dll)</item>
        /// <item><c>--log</c> Log file path [optional]</item>
        /// <item><c>--sev</c> Log level [optional]. See <see cref="HydraLogLevel"/>.</item>
        /// </list>
        /// </summary>
        /// <param name="waitHandleName">Hydra executable shared event name [cannot be <c>null</c>]</param>
        /// <param name="logFilepath">Custom log file path for easy configuration. Overrides the one in <see cref="config"/>.<see cref="SdkConfiguration.HydraLogFullFilePath"/> [optional]</param>
        /// <param name="severity">See <see cref="HydraLogLevel"/> [optional]</param>
        /// <returns>Initialization parameters collection to be used with <see cref="MelraDor"/> service.</returns>
        private ReadOnlyCollection<string> BuildDefaultArgumentsList(string waitHandleName,
            string? logFilepath, string? severity)
        {
            // Lower-casing makes the comparison with SEVERITYOFF case-insensitive, so "OFF" also
            // turns logging off.
            severity = severity?.ToLowerInvariant();

            // "--rdy" and its value share one list entry, while the other flags use separate
            // entries. Launch joins everything with single spaces, so both forms give the same
            // command line.
            var parameters = new List<string>
            {
                // Named Event (TunnelController object waits for Hydra to register RPC server)
                "--rdy " + waitHandleName,

                "--parent-path"
            };

            // The path is wrapped in quotes so that a path containing spaces stays one argument
            // when the list is joined with spaces.
            var parentProcessAbsolutePath = Process.GetCurrentProcess().MainModule!.FileName;
            var parentProcessPath = "\"" + parentProcessAbsolutePath + "\"";
            parameters.Add(parentProcessPath);

            // The wintun path comes only from configuration and is quoted for the same reason as
            // the parent path.
            parameters.Add("--wintun-path");
            var wintunAbsolutePath = config.HydraWintunLibraryPath;
            var wintunLibPath = "\"" + wintunAbsolutePath + "\"";
            parameters.Add(wintunLibPath);

            // Hydra Log
            if (config.EnableHydraLogs && severity != SEVERITYOFF)
            {
                // An explicit logFilepath wins over the configured path. Either one is wrapped in
                // quotes.
                var finalLogAbsolutePath = config.HydraLogFullFilePath;
                var logFilePath =
                    "\"" + (string.IsNullOrWhiteSpace(logFilepath)
                        ? finalLogAbsolutePath
                        : logFilepath) + "\"";
                // Without a severity argument, the configured HydraLogLevel name is used in lower
                // case.
                var logLevel = severity ?? config.HydraLogLevel.ToString().ToLowerInvariant();

                if (!string.IsNullOrWhiteSpace(logFilePath) &&
                    !string.IsNullOrWhiteSpace(logLevel))
                {
                    // "--log" and "--sev" are added together or not at all.
                    parameters.Add("--log");
                    parameters.Add(logFilePath);
                    parameters.Add("--sev");
                    parameters.Add(logLevel);
                }
            }

            // Wraps the list as read-only. Launch only joins it into the argument string.
            return parameters.AsReadOnly();
        }

        /// <summary>
        /// Severity value that suppresses "--log" and "--sev" even when EnableHydraLogs is true.
        /// </summary>
        internal const string SEVERITYOFF = "off";

        /// <summary>
        /// Launches the Hydra process with initialization parameters.
        /// </summary>
        /// <param name="optionalParameters">Optional parameters.</param>
        /// <param name="token">Operational cancellation token.</param>
        /// <returns>Valid instance of the <see cref="HydraProcessParameters"/> to
        /// be used further.</returns>
        /// <exception cref="System.IO.FileNotFoundException">Specified Hydra executable path does not exist. -or- A required library does not exist.</exception>
        /// <exception cref="System.OperationCanceledException"><paramref name="token"/> is cancelled.</exception>
        /// <exception cref="UnifiedSDK.Tunnel.Model.Exceptions.ExtProcException">Failed to run the process.</exception>
        private HydraProcessParameters Launch(IStartHydraTunnelParameters? optionalParameters,
            CancellationToken token)
        {
            // Checks run in a fixed order: executable path, executable, Melrador library, wintun
            // library. Each failure throws FileNotFoundException carrying the path, before any
            // event or process is created.
            if (string.IsNullOrEmpty(ProcessPath))
            {
                throw new FileNotFoundException("Hydra executable path should not be empty!",
                    ProcessPath);
            }

            if (!File.Exists(ProcessPath))
            {
                throw new FileNotFoundException("Hydra executable file does not exist.",
                    ProcessPath);
            }

            if (File.GetAttributes(ProcessPath).HasFlag(FileAttributes.Directory))
            {
                throw new FileNotFoundException("Hydra executable is not a file.", ProcessPath);
            }

            // The Melrador library is only checked for presence here and for its certificate
            // later. It isn't passed on the command line.
            if (!File.Exists(config.HydraMelradorLibraryPath))
            {
                throw new FileNotFoundException("File " + config.MelradorLibraryName + " does not exist.",
                    config.HydraMelradorLibraryPath);
            }

            if (!File.Exists(config.HydraWintunLibraryPath))
            {
                throw new FileNotFoundException("File " + config.WintunLibraryName + " does not exist.",
                    config.HydraWintunLibraryPath);
            }

            // The same name goes to the process as the "--rdy" argument, so the process can signal
            // this event once its RPC object is registered.
            var eventName = CreateRandomEventName();
            // The manual-reset event stays signalled once the process sets it, so a late wait
            // still sees it. The init flag is not checked, so an event with the same name that
            // already exists is opened rather than rejected.
            // Named events exist only on Windows; elsewhere the event is unnamed.
            var eventWaitHandle = OperatingSystem.IsWindows()
                ? new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out var init)
                : new EventWaitHandle(false, EventResetMode.ManualReset);
            // We have chance to initialize a defective wait handle here - make sure to cleanup. 

            try
            {
                // When logging is on, the folder that will receive the log is created first. The
                // directory of an explicit LogFilePath is used if one is given, otherwise
                // HydraLogFolder.
                if (config.EnableHydraLogs)
                {
                    var existingParentAbsolutePath =
                        string.IsNullOrWhiteSpace(optionalParameters?.LogFilePath)
                            ? config.HydraLogFolder
                            : Path.GetDirectoryName(optionalParameters?.LogFilePath);

                    if (!string.IsNullOrWhiteSpace(existingParentAbsolutePath) &&
                        !Directory.Exists(existingParentAbsolutePath))
                    {
                        Directory.CreateDirectory(existingParentAbsolutePath);
                    }
                }

                // Cancellation is checked before the certificate checks and the process start.
                // Once Process.Start has run, Launch no longer checks the token.
                token.ThrowIfCancellationRequested();

                var processArguments = BuildDefaultArgumentsList(eventName,
                    optionalParameters?.LogFilePath, optionalParameters?.Severity);

                // Both the executable and the Melrador library go through
                // Check.HasTrustedCertificate before the start. Any exception reaches the outer
                // catch, which disposes the event.
                Check.HasTrustedCertificate(ProcessPath);
                Check.HasTrustedCertificate(config.HydraMelradorLibraryPath);

                // Setup process
                var process = new ProcessStartInfo
                {
                    FileName = ProcessPath,
                    Arguments = String.Join(" ", processArguments),
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };


                token.ThrowIfCancellationRequested();

                // Stored in the field so the Process property and Dispose can reach it. It is set
                // back to null if the start fails.
                this.process = Process.Start(process);

                try
                {
                    // Process.Start can return null instead of throwing, so that case is turned
                    // into ExtProcException.
                    if (this.process == null)
                    {
                        throw new ExtProcException("Failed to start the process.");
                    }

                    logger.LogDebug(
                        $"Started Hydra tunnel process. ProcessId: {this.process.Id}");

                    // On success the caller owns the event and the process. StartAsync disposes
                    // both through using declarations.
                    return new HydraProcessParameters(eventName, eventWaitHandle, this.process,
                        ProcessPath);
                }
                catch (Exception exception)
                {
                    // Any failure after the start drops the process object and clears the field,
                    // then rethrows to the outer catch.
                    this.process?.Dispose();
                    this.process = null;
                    // ExceptionDispatchInfo rethrows the original exception with its stack trace.
                    // The following throw only satisfies the compiler's flow analysis.
                    ExceptionDispatchInfo.Capture(exception).Throw();

                    // This should never happen.
                    throw;
                }
            }
            catch (Exception exception)
            {
                // The event is disposed only on failure. On success, ownership passes to the
                // caller inside HydraProcessParameters.
                eventWaitHandle.Dispose();
                ExceptionDispatchInfo.Capture(exception).Throw();

                throw;
            }
        }

        /// <summary>
        /// Initializes Hydra Tunnel process. See <see cref="MelraDor.Launch"/> for more information.
        /// </summary>
        /// <param name="host">The default RPC object created by Hydra.</param>
        /// <param name="configuration">Encrypted configuration block (base64 encoded).</param>
        /// <param name="optionalParameters"></param>
        private void InitializeHost(ITunnelManager host, string configuration,
            IStartHydraTunnelParameters? optionalParameters)
        {
            // The PEM certificate is sent only when the optional parameters carry one.
            if (optionalParameters is { Certificate: { } })
            {
                host.AssignPemCertificate(optionalParameters.Certificate);
            }

            // The isolated storage directory is created before its path goes to the host.
            var isolatedStoragePath = config.HydraIsolatedStoragePath;

            if (!Directory.Exists(isolatedStoragePath))
            {
                Directory.CreateDirectory(isolatedStoragePath);
            }

            // Storage path, then configuration, then outstanding-socket auditing. Socket auditing
            // is what produces the AuditSocketCreate and AuditSocketClose callbacks.
            host.AssignIsolatedStoragePath(isolatedStoragePath);
            host.AssignConfiguration(configuration);
            host.EnableAuditOutstandingSockets(true);
            var adapterConfig = optionalParameters?.AdapterConfig;
            // adapterConfig may be null. The manager then suggests a configuration without caller
            // input.
            var adapter = networkInterfaceConfigurationManager.SuggestNetworkInterfaceConfiguration(adapterConfig);

            // Addresses are sent as strings, and the mask is built from the prefix length for the
            // local address family. For example, IPv4 with prefix 24 gives 255.255.255.0.
            host.AssignInterfaceConfiguration(
                adapter.LocalAddress.ToString(),
                adapter.RemoteAddress.ToString(),
                SubnetMaskConverter.GetSubnetIPAddressFromPrefixLength(adapter.LocalAddress.AddressFamily, adapter.PrefixLength)
                .ToString());

            // Set before the name is sent, so AdapterName always matches what the host was told.
            AdapterName = adapterConfig?.AdapterName ?? DefaultAdapterName;
            host.SetWinTunAdapterName(AdapterName ?? string.Empty);
            // DHCP is off unless the adapter configuration turns it on.
            host.EnableDhcp(adapterConfig?.UseDhcp ?? false);

            // These switches make the process call AuditTraffic and FireshieldDomainBlocked on
            // this controller.
            host.EnableAuditTraffic(true);
            host.EnableFireshieldDomainBlocked(true);

            try
            {
                // The returned device info supplies the adapter index used by NotifyState. Any
                // failure here is wrapped in HydraException, which StartAsync's cleanup then
                // handles.
                NetworkDeviceInfo = host.InitNetworkDevice(NetDeviceType.WinTun, VTHint);
            }
            catch (Exception exception)
            {
                throw new HydraException("Failed to initialize network device.", exception);
            }
        }

        /// <summary>
        /// Creates awaitable wait handle instance, which is signalled when the
        /// process finishes. Also properly cleans up unmanaged resources.
        /// </summary>
        /// <param name="processFinished">Task that completes when the process finishes.</param>
        /// <param name="process">Instance of the <see cref="Process"/>.</param>
        /// <returns>Awaitable process exit code.</returns>
        private async Task<int> AsyncWaitForProcessExit(Task processFinished,
            ProcessHandle process)
        {
            // Clone safe handle for this thread usage. Remember to release it when
            // finished.
            process = process.Clone();

            // Becomes the Exhausted task. Its result is the process exit code, or a native error
            // code if the exit code can't be read.
            try
            {
                // Wait for the process to exit
                await processFinished.ConfigureAwait(false);
                // int.MaxValue is only a starting value. It is replaced either by the queried exit
                // code or by the native error code below.
                var exitCode = int.MaxValue;

                // Since process finished this call should always success.
                try
                {
                    // Check process return code and decide what to do.
                    exitCode = process.QueryExitCode();
                }
                catch (Win32Exception exception)
                {
                    logger.LogError(exception, "AsyncWaitForProcessExit failed");
                    // If reading the exit code fails, the Win32 error code takes its place as the
                    // task result.
                    exitCode = exception.NativeErrorCode;
                }

                // Clearing device info and the shared handle makes IsClosedOrInvalid true, so
                // later StopAsync calls return at once. The cloned handle is released separately
                // in finally.
                NetworkDeviceInfo = null;
                ProcessHandle?.Dispose();
                ProcessHandle = null;

                // Make sure we broadcast event the asynchronous way to prevent chain
                // deadlock if process end was forced, but not ready yet.
                _ = Task.Run(() => { Exited?.Invoke(this, new ProcessExitEventArgs(exitCode)); });

                // This value becomes the result of the Exhausted task, which StopAsync awaits.
                return exitCode;
            }
            finally
            {
                // Release resources for this thread.
                process.Dispose();
            }
        }

        /// <summary>
        /// Returns null if no control object has been stored yet. Otherwise it makes four RPC
        /// queries, and any failure reaches the caller.
        /// </summary>
        internal ISessionInfo? GetSessionInfo()
        {
            // A local copy keeps all four queries on the same object even if the field changes
            // meanwhile.
            var rpcObj = this.rpcObj;

            if (rpcObj == null)
            {
                return null;
            }

            // One activation scope covers all four queries and ends when the method returns.
            using var activation = Context.ActivateForRpcCall();

            // The queries run in declaration order. Unlike GetConnectionLog, nothing is swallowed
            // here, so a failing query ends the whole call.
            return new HydraSessionInfo
            {
                SessionId = querySessionIdRpcCall(),
                ProtocolVersion = queryProtocolVersionRpcCall(),
                ConnectionLog = queryConnectionLogRpcCall(),
                ConnectedServerInfo = queryConnectedServerInfoRpcCall()
            };

            // COM failures become ExtProcException. InvalidCastException is first checked by
            // TranslateInvalidCastException, which may throw a more specific exception; otherwise
            // the original is rethrown.
            Guid querySessionIdRpcCall()
            {
                logger.LogDebug("Querying Session Id");

                try
                {
                    var sessionId = rpcObj.QuerySessionId();

                    return sessionId;
                }
                catch (ExternalException exception)
                {
                    logger.LogError(exception, "Failed to query Session Id");

                    throw new ExtProcException("Failed to query Session Id", exception);
                }
                catch (InvalidCastException exception)
                {
                    TranslateInvalidCastException(rpcObj, exception);

                    throw;
                }
            }

            string queryProtocolVersionRpcCall()
            {
                logger.LogDebug("Querying Version Info");

                try
                {
                    var version = rpcObj.GetVersionString();

                    // An empty or whitespace version is treated as a failure. This
                    // InvalidOperationException isn't caught by the handlers below, so it reaches
                    // the caller.
                    if (string.IsNullOrWhiteSpace(version))
                    {
                        throw new InvalidOperationException("Invalid version info " + version)
                        {
                            Data = { ["VERSION_STRING"] = version }
                        };
                    }

                    return version;
                }
                catch (ExternalException exception)
                {
                    logger.LogError(exception, "Failed to query Version Info");

                    throw new ExtProcException("Failed to query Version Info", exception);
                }
                catch (InvalidCastException exception)
                {
                    TranslateInvalidCastException(rpcObj, exception);

                    throw;
                }
            }

            string? queryConnectionLogRpcCall()
            {
                logger.LogDebug("Querying Connection Log");

                try
                {
                    return rpcObj.QueryConnectionLog();
                }
                catch (ExternalException exception)
                {
                    logger.LogError(exception, "Failed to query Connection Log");

                    throw new ExtProcException("Failed to query Connection Log", exception);
                }
                catch (InvalidCastException exception)
                {
                    TranslateInvalidCastException(rpcObj, exception);

                    throw;
                }
            }

            string? queryConnectedServerInfoRpcCall()
            {
                logger.LogDebug("Querying connected server info");

                try
                {
                    return rpcObj.QueryConnectedServerInfo();
                }
                catch (ExternalException exception)
                {
                    logger.LogError(exception, "Failed to query connected server info");

                    throw new ExtProcException("Failed to query connected server info", exception);
                }
                catch (InvalidCastException exception)
                {
                    TranslateInvalidCastException(rpcObj, exception);

                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the connection log, or null when there is no control object or any query fails.
        /// Failures are logged, not thrown.
        /// </summary>
        internal string? GetConnectionLog()
        {
            try
            {
                logger.LogDebug("Querying Connection Log");

                // Copied to a local so a change to the field during the call can't swap the
                // object.
                var controlObject = rpcObj;

                if (controlObject == null)
                {
                    return null;
                }

                // The activation scope spans the RPC call and ends when the method returns.
                using var activation = Context.ActivateForRpcCall();

                try
                {
                    string connectionLog = controlObject.QueryConnectionLog();
                    return connectionLog;
                }
                catch (ExternalException exception)
                {
                    logger.LogError(exception, "Failed to query Connection Log");

                    throw new ExtProcException("Failed to query Connection Log", exception);
                }
                catch (InvalidCastException exception)
                {
                    // The translation may throw ExtProcException or an HRESULT-based exception,
                    // which the outer catches turn into a null result.
                    TranslateInvalidCastException(controlObject, exception);

                    throw;
                }
            }
            catch (ExtProcException)
            {
                // This error is already logged.
            }
            catch (InvalidComObjectException)
            {
            }
            catch (Exception exception)
            {
                // Anything not handled above is logged, and the method still returns null.
                logger.LogError(exception, "Querying Connection Log failed");
            }

            return null;
        }

        /// <summary>
        /// Same pattern as GetConnectionLog, applied to the connected-server query. It returns null
        /// on a missing object or on failure.
        /// </summary>
        internal string? QueryConnectedServerInfo()
        {
            try
            {
                logger.LogDebug("Querying connected server info");

                var controlObject = rpcObj;

                if (controlObject == null)
                {
                    return null;
                }

                using var activation = Context.ActivateForRpcCall();

                try
                {
                    string server = controlObject.QueryConnectedServerInfo();
                    return server;
                }
                catch (ExternalException exception)
                {
                    logger.LogError(exception, "Failed to query connected server info");

                    throw new ExtProcException("Failed to query connected server info", exception);
                }
                catch (InvalidCastException exception)
                {
                    TranslateInvalidCastException(controlObject, exception);

                    throw;
                }
            }
            catch (ExtProcException)
            {
                // This error is already logged.
            }
            catch (InvalidComObjectException)
            {
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Querying connected server info failed");
            }

            return null;
        }

        /// <summary>
        /// Creates protected socket instance using RPC call from host's internal tunnel.
        /// This is primary used outside the tunnel.
        /// </summary>
        /// <returns>Unmanaged socket object.</returns>
        internal Socket? CreateProtectedSocket()
        {
            // Returns null when there is no control object or the RPC fails. Failures are logged,
            // not thrown.
            try
            {
                logger.LogDebug("Creating protected socket");

                var controlObject = rpcObj;

                if (controlObject == null)
                {
                    return null;
                }

                using var activation = Context.ActivateForRpcCall();

                try
                {
                    // The current process id lets the tunnel process return protocol information
                    // usable in this process. Socket(SocketInformation) builds the socket from it.
                    var dwProcessId = Process.GetCurrentProcess().Id;
                    var pSocketInfo = controlObject.CreateProtectedSocket(dwProcessId);

                    var socketInfo = new SocketInformation
                    {
                        ProtocolInformation = pSocketInfo.ProtocolInfo
                    };

                    var socket = new Socket(socketInfo);

                    // The process-side handle is kept under the new socket's handle so
                    // ReleaseProtectedSocket can send it back. TryAdd fails only if that handle
                    // key is already present.
                    if (!protectedSocketsMap.TryAdd(socket.Handle, pSocketInfo.Handle))
                    {
                        logger.LogError(
                            @"CreateProtectedSocket: Failed to store protected socket information. This should never happen, please investigate.");
                    }

                    return socket;
                }
                catch (ExternalException exception)
                {
                    logger.LogError(exception, "Failed to create protected socket");

                    throw new ExtProcException("Failed to create protected socket", exception);
                }
                catch (InvalidCastException exception)
                {
                    TranslateInvalidCastException(controlObject, exception);

                    throw;
                }
            }
            catch (ExtProcException)
            {
                // This error is already logged.
            }
            catch (InvalidComObjectException)
            {
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Failed to create protected socket");
            }

            return null;
        }

        /// <summary>
        /// Returns the process-side socket through RPC and drops the map entry. It doesn't close
        /// the managed socket, and errors are logged, not thrown.
        /// </summary>
        internal void ReleaseProtectedSocket(Socket? socket)
        {
            try
            {
                logger.LogDebug("Releasing protected socket");

                var controlObject = rpcObj;

                if (controlObject == null)
                {
                    // Without a control object, only the local map entry is removed and no RPC is
                    // made.
                    protectedSocketsMap.TryRemove(socket.Handle, out var _);

                    return;
                }

                using var activation = Context.ActivateForRpcCall();

                try
                {
                    // If no entry exists, TryRemove leaves rawSocketInfo at 0, and that value is
                    // still passed to the process below.
                    if (!protectedSocketsMap.TryRemove(socket.Handle, out var rawSocketInfo))
                    {
                        logger.LogError(
                            @"ReleaseProtectedSocket: Failed to retrieve protected socket information. This should never happen, please investigate.");
                    }

                    controlObject.ReleaseProtectedSocket(rawSocketInfo);
                }
                catch (ExternalException exception)
                {
                    logger.LogError(exception, "Failed to release protected socket");

                    throw new ExtProcException("Failed to release protected socket", exception);
                }
                catch (InvalidCastException exception)
                {
                    TranslateInvalidCastException(controlObject, exception);

                    throw;
                }
            }
            catch (ExtProcException)
            {
                // This error is already logged.
            }
            catch (InvalidComObjectException)
            {
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Failed to release protected socket");
            }
        }

        /// <summary>
        /// Asks the object's IUnknown for ITunnelManager to learn why a cast failed. E_NOINTERFACE
        /// becomes a configuration error, and a disconnected object or unavailable server becomes
        /// ExtProcException. Any other failed HRESULT becomes its own exception. On success nothing
        /// is thrown and callers rethrow the original.
        /// </summary>
        private static void TranslateInvalidCastException(ITunnelManager rpcObj, InvalidCastException handlingException)
        {
            var rawPtr = Marshal.GetIUnknownForObject(rpcObj);
            var iid = typeof(ITunnelManager).GUID;
            var hr = new HRESULT(Marshal.QueryInterface(rawPtr, ref iid, out var ptr));

            try
            {
                if (hr == HRESULT.E_NOINTERFACE)
                {
                    // This should never happen.
                    throw new InvalidOperationException("Invalid application configuration.",
                        handlingException);
                }

                if (hr == HRESULT.RPC_E_DISCONNECTED ||
                    hr == (HRESULT)Win32Error.RPC_S_SERVER_UNAVAILABLE)
                {
                    // Process state is considered unknown at this moment.
                    throw new ExtProcException(
                        "The process has withdrawn the communication object.", handlingException);
                }

                // Failed codes that weren't matched above are turned into their standard exception
                // by HRESULT.GetException.
                if (hr.Failed)
                {
                    throw hr.GetException();
                }
            }
            finally
            {
                // Call IUnknown.Release
                Marshal.Release(ptr);
            }
        }

        #endregion

        #region public members

        /// <summary>
        /// This method attempts to gently terminate Hydra process by
        /// calling the RPC Quit function. If that fails, it terminates
        /// the process.
        /// </summary>
        internal async Task StopAsync(int error)
        {
            // Nothing to stop when there is no handle, the handle is closed, or the process has
            // already exited (WaitOne(0) returns true).
            if (IsClosedOrInvalid || ProcessHandle.WaitOne(0))
            {
                return;
            }

            // A live handle without a control object fails loudly instead of leaving the process
            // running.
            if (rpcObj == null)
            {
                throw new InvalidOperationException(
                    $"The field {nameof(rpcObj)} is not initialized.");
            }

            // Only the first caller sends Quit. Every caller, including concurrent ones, then
            // waits on the same Exhausted task.
            if (Interlocked.CompareExchange(ref quitPending, 1, 0) == 0)
            {
                try
                {
                    using (Context.ActivateForRpcCall(false))
                    {
                        // Quit only requests shutdown. Completion is seen through Exhausted once
                        // the process handle is signalled.
                        rpcObj.Quit(error);
                    }
                    // Now wait for the process to quit peacefully using AsyncWaitForProcessExit closure.
                }
                catch (ExternalException exception)
                {
                    try
                    {
                        // If Quit fails over COM, the process is terminated with the failure's
                        // HRESULT as its exit code. Access denied is ignored, and the method still
                        // waits on Exhausted.
                        ProcessHandle.Terminate(exception.HResult);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        ;
                    }

                    // The process might quit with unknown reason.
                }
                catch (InvalidCastException exception)
                {
                    // The flag is reset so a later call may send Quit again, since this failure
                    // gives no sign the request arrived.
                    Interlocked.Exchange(ref quitPending, 0);

                    // This should never happen.
                    throw new InvalidOperationException("Invalid application configuration.",
                        exception);
                }
            }

            if (Exhausted == null)
            {
                throw new InvalidOperationException(
                    $"The field {nameof(Exhausted)} is not initialized.");
            }

            // Completes when the process exits, with the exit code from AsyncWaitForProcessExit.
            await Exhausted.ConfigureAwait(false);
        }

        /// <summary>
        /// This task will complete when the Hydra process exits.
        /// </summary>
        internal Task<int>? Exhausted { get; private set; }

        /// <summary>
        /// Indicates whether the Hydra process handle is missing, closed or invalid.
        /// </summary>
        internal bool IsClosedOrInvalid => ProcessHandle == null || ProcessHandle.IsClosedOrInvalid;

        /// <summary>
        /// The Hydra process started by <see cref="Launch"/>.
        /// </summary>
        internal Process? Process => process;

        /// <summary>
        /// Process handle assigned during <see cref="StartAsync"/>.
        /// </summary>
        /// <remarks>This field can be <c>null</c>.</remarks>
        internal ProcessHandle? ProcessHandle { get; private set; }

        /// <summary>
        /// Configured network adapter data generated by the Hydra process
        /// during initialization of the network device. This field can be <c>null</c>.
        /// </summary>
        internal NETWORK_DEVICE_INFO? NetworkDeviceInfo { get; private set; }

        /// <summary>
        /// Configured Hydra executable path.
        /// See <see cref="MelraDor.BuildDefaultArgumentsList"/> for more information.
        /// </summary>
        internal string ProcessPath => config.HydraExecutablePath;

        /// <summary>
        /// Launches the Hydra process and starts the tunnel asynchronously.
        /// </summary>
        /// <param name="hydraConfig">Instance Hydra Config</param>
        /// <param name="optionalParameters">Optional parameters</param>
        /// <param name="token">Cancellation token</param>
        internal Task StartAsync(HydraConfiguration hydraConfig,
            IStartHydraTunnelParameters? optionalParameters, CancellationToken token)
            => StartAsync(() => Launch(optionalParameters, token), hydraConfig, optionalParameters, token);

        /// <summary>
        /// Starts the Hydra process with <paramref name="launch"/> (<see cref="Launch"/>), then
        /// connects to it and starts the tunnel.
        /// </summary>
        internal async Task StartAsync(Func<HydraProcessParameters> launch, HydraConfiguration hydraConfig,
            IStartHydraTunnelParameters? optionalParameters, CancellationToken token)
        {
            // Steps are ordered: launch, hook output, join the job object, wait for readiness,
            // look up and register the COM object, configure the host, store state, then call
            // Start. Any failure after the handle exists kills the process.
            token.ThrowIfCancellationRequested();

            try
            {
                // The launch delegate lets a caller supply its own start routine. The public
                // overload passes Launch.
                var hydraProcess = launch();
                token.ThrowIfCancellationRequested();

                // The executable name and process id form the Running Object Table name looked up
                // below. For example, "C:\x\Hydra.exe" with id 4242 gives "hydra:4242".
                var processAbsolutePath = hydraProcess.Executable;
                // The ready event and the Process object are disposed when StartAsync returns.
                // From then on the process is followed through processHandle.
                using var rpcReadyEventWaitHandle = hydraProcess.ReadyEventWaitHandle;
                using var process = hydraProcess.Process;

                // Configure output/error handling.
                var objectId = string.Format(CultureInfo.InvariantCulture, "{0}:{1}",
                    Path.GetFileNameWithoutExtension(processAbsolutePath).ToLowerInvariant(),
                    process.Id);

                // Output lines are logged at debug level and error lines at error level, and blank
                // lines are skipped. BeginOutputReadLine and BeginErrorReadLine start the
                // asynchronous reads that raise these events.
                if (process.StartInfo.RedirectStandardOutput)
                {
                    process.OutputDataReceived += (sender, args) =>
                    {
                        if (!string.IsNullOrWhiteSpace(args.Data))
                        {
                            logger.LogDebug(args.Data);
                        }
                    };

                    process.BeginOutputReadLine();
                }

                if (process.StartInfo.RedirectStandardError)
                {
                    process.ErrorDataReceived += (sender, args) =>
                    {
                        if (!string.IsNullOrWhiteSpace(args.Data))
                        {
                            logger.LogError(args.Data);
                        }
                    };

                    process.BeginErrorReadLine();
                }

                // Initialise native wait handle override from .NET Version to reflect Hydra Process
                ProcessHandle processHandle = hydraProcess.ProcessHandle ==
                                              IntPtr.Zero
                    ? ProcessHandle.FromProcess(hydraProcess.Process)
                    : ProcessHandle.FromHandle(hydraProcess.ProcessHandle);

                // Access denied from the job assignment is tolerated while the process is still
                // alive. It fails only if the process has already exited.
                try
                {
                    JobObject.AssignProcess(processHandle);
                    logger.LogDebug("Assigned hydra process to JobObject");
                }
                catch (UnauthorizedAccessException exception)
                {
                    var processExited = processHandle.WaitOne(0);

                    if (processExited)
                    {
                        throw new ExtProcException(
                            "Failed to communicate with the process because it has terminated.",
                            exception);
                    }
                }

                try
                {
                    // Both waits start before either is awaited. The ready wait uses the
                    // one-minute timeout and the token, and the exit wait completes when the
                    // process ends.
                    var rpcReadyTask = rpcReadyEventWaitHandle.WaitOneAsync(rpcReadyTimeout, token);
                    var processFinished = processHandle.WaitOneAsync();
                    token.ThrowIfCancellationRequested();

                    // If the process exits first, the ready event would never arrive, so launching
                    // stops here.
                    if (await Task.WhenAny(rpcReadyTask, processFinished) == processFinished)
                    {
                        throw new ExtProcException(
                            "Failed to communicate with the process because it has terminated prematurely.");
                    }

                    // A false result means the timeout passed without the event being signalled.
                    var rpcReady = await rpcReadyTask;

                    if (!rpcReady)
                    {
                        throw new ExtProcException(
                            "The process has failed to register it's RPC interface within specified timeout.");
                    }

                    logger.LogDebug("Hydra process is ready for communication");
                    token.ThrowIfCancellationRequested();

                    // The activation scope stays open for the rest of this try block, covering
                    // lookup, registration, configuration and Start.
                    using var _ = Context.ActivateForRpcCall(false);
                    token.ThrowIfCancellationRequested();

                    // Enumerate Running Object Table to find if we have our proper object registered and available.
                    ITunnelManager controlObject;
                    try
                    {
                        // The cast is the first COM call on the object. MK_E_UNAVAILABLE means
                        // nothing is registered under objectId.
                        controlObject = (ITunnelManager)OleAutomation.GetRunningObject(objectId);
                        logger.LogDebug("Get running hydra communication object");
                    }
                    catch (InvalidOperationException ex) when (new HRESULT(ex.GetBaseException()
                                                                   .HResult) ==
                                                               HRESULT.MK_E_UNAVAILABLE)
                    {
                        throw new ExtProcException(
                            "The process has failed to register communication object.", ex);
                    }
                    token.ThrowIfCancellationRequested();

                    // Assign event handlers.
                    try
                    {
                        // From here on the process can call the ITunnelController methods of this
                        // instance.
                        controlObject.AssignController(this);
                    }
                    catch (InvalidCastException exception)
                    {
                        // The COM reference is released on every failure path here before the
                        // exception moves on.
                        Marshal.ReleaseComObject(controlObject);
                        TranslateInvalidCastException(controlObject, exception);
                    }
                    catch (ExternalException exception)
                    {
                        Marshal.ReleaseComObject(controlObject);
                        throw new ExtProcException(
                            "The process has failed to register it's control object.", exception);
                    }
                    catch (SystemException exception)
                    {
                        // Make sure to release unmanaged COM object manually.
                        Marshal.ReleaseComObject(controlObject);
                        ExceptionDispatchInfo.Capture(exception).Throw();

                        // This should never happen.
                        throw;
                    }
                    token.ThrowIfCancellationRequested();

                    // Initialise Hydra host
                    InitializeHost(controlObject, hydraConfig.ToString(), optionalParameters);

                    // Assign to local field before starting using `rpcObj` field.
                    rpcObj = controlObject;
                    // The control object, handle and Exhausted task are stored before Start, so
                    // callbacks and StopAsync triggered by starting already see them.
                    ProcessHandle = processHandle;
                    Exhausted =
                        AsyncWaitForProcessExit(processFinished, processHandle);

                    // Start Tunnel process
                    rpcObj.Start();
                    // The effective configuration is read back only to be written to the debug
                    // log.
                    var debugConfiguration = rpcObj.DebugGetConfiguration();
                    logger.LogDebug("Connecting with hydra config:\r\n" + debugConfiguration);
                    token.ThrowIfCancellationRequested();
                }
                catch (Exception exception)
                {
                    // Cleanup
                    try
                    {
                        // Any failure after the handle exists kills the process with exit code -1.
                        // If termination is denied, it blocks until the process exits. Other
                        // termination errors are ignored, then the original exception is rethrown.
                        processHandle.Terminate(-1);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        processHandle.WaitOne();
                    }
                    catch (Exception)
                    {
                        ;
                    }

                    processHandle.Dispose();
                    ExceptionDispatchInfo.Capture(exception).Throw();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation reaches the caller unchanged. Every other failure is wrapped in
                // HydraException.
                throw;
            }
            catch (Exception exception)
            {
                throw new HydraException("Failed to launch hydra.", exception);
            }
        }

        private readonly NetworkInterfaceConfigurationManager networkInterfaceConfigurationManager;
        private readonly ILogger<MelraDor> logger;
        private readonly SdkConfiguration config;

        /// <summary>
        /// Created on first use of Context under contextLock and then reused for every RPC
        /// activation.
        /// </summary>
        private volatile MelraDorContext? context;
        internal MelraDorContext Context
        {
            get
            {
                lock (contextLock)
                {
                    return context ??= new MelraDorContext();
                }
            }
        }

        /// <summary>
        /// Last adapter index carried by a forwarded state change, set by StateChangedInternal.
        /// </summary>
        private int tunnelAdapterIndex;

        /// <summary>
        /// 0 or 1, switched with Interlocked in StopAsync so Quit is sent at most once unless it
        /// fails with InvalidCastException.
        /// </summary>
        private int quitPending;

        private Process? process;

        /// <summary>
        /// Set only after InitializeHost succeeds. Every RPC helper reads it into a local and
        /// treats null as having no process to talk to.
        /// </summary>
        private ITunnelManager? rpcObj;
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Only disposes the stored Process object. It neither sends Quit nor terminates the tunnel
        /// process.
        /// </summary>
        public void Dispose()
        {
            process?.Dispose();
        }

        #endregion
    }
}
