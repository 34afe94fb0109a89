using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Web;
using Backend.UserApi;
using Backend.UserApi.Model.Network;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using UnifiedSDK.ServiceDiscovery;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;
using UnifiedSDK.Tunnel.Model.Common.Networking.Routing;
using UnifiedSDK.Tunnel.Model.Common.Security;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Configuration.ConfigApiService;
using UnifiedSDK.Tunnel.Model.Configuration.Tracking;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Quirks;
using UnifiedSDK.Tunnel.Model.Reporting;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.SplitTunneling.Bypass;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.ConfigurationManager;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Fireshield;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec;
using UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn;
using UnifiedSDK.Tunnel.Model.Tunnel.Tracking;
using UnifiedSDK.Tunnel.Model.Tunnel.Wireguard;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel;

/// <summary>
/// Provides a static API for managing and accessing key SDK components,
/// including tunnel services, firewall operations, configuration, and backend integration.
/// </summary>
/// <remarks>
/// Use <see cref="Initialize"/> (or one of its overloads) before accessing any SDK functionality.
/// Each exposed property (e.g., <see cref="TunnelProvider"/>, <see cref="Firewall"/>, <see cref="ConfigurationProvider"/>) is lazily
/// initialized.
/// </remarks>
/// <seealso cref="Initialize"/>
/// <seealso cref="ConfigurationProvider"/>
/// <seealso cref="BackendProvider"/>
/// <seealso cref="TunnelProvider"/>
/// <seealso cref="NetFilterSdkProvider"/>
/// <seealso cref="Firewall"/>
/// <seealso cref="Fireshield"/>
/// <example>
/// <code>
/// SdkProvider.Initialize(baseBackendUri, null, appVersion, carrierId, deviceIdParams, deviceName);
/// var tunnel = SdkProvider.TunnelProvider;
/// var firewall = SdkProvider.Firewall;
/// SdkProvider.Deinitialize();
/// </code>
/// </example>
public static class SdkProvider
{
    private const int MAX_PATH = 256;
    private const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

    private delegate bool SetDefaultDllDirectoriesInvoker(uint directoryFlags);

    private static IHostBuilder hostBuilder = new HostBuilder()
        .ConfigureServices(RegisterTypes);

    private static readonly List<Func<IHostBuilder, IHostBuilder>> hostBuilderSetup = new();

    private static ILogger? logger;
    private static IHost? host;
    private static BackendProvider? backendProvider;
    private static ConfigurationProvider? configurationProvider;
    private static TunnelNotificationProxy? notifications;
    private static TunnelProvider? tunnelProvider;
    private static NetFilterSdkProvider? netFilterSdkProvider;
    private static Firewall? firewall;
    private static FireshieldService? fireshield;
    private static Version? appVersion;
    private static Version? sdkVersion;
    private static string? deviceId;
    private static string? carrierId;
    private static string? quirkPath;

    /// <summary>
    /// Gets the SDK configuration settings shared by the SDK components.
    /// </summary>
    public static SdkConfiguration Configuration { get; } = new();

    /// <summary>
    /// Gets the provider instance used to manage tunnel connections and operations.
    /// </summary>
    public static ITunnelProvider TunnelProvider => tunnelProvider ?? (tunnelProvider = GetRequiredService<TunnelProvider>());

    /// <summary>
    /// Gets the provider instance for managing NetFilter SDK operations and network filtering configurations.
    /// </summary>
    public static NetFilterSdkProvider NetFilterSdkProvider => netFilterSdkProvider ?? (netFilterSdkProvider = GetRequiredService<NetFilterSdkProvider>());

    /// <summary>
    /// Gets the firewall instance used to manage and control application firewall policies.
    /// </summary>
    public static IFirewall Firewall => firewall ?? (firewall = GetRequiredService<Firewall>());

    /// <summary>
    /// Gets the shared <see cref="IFireshield"/> instance used for global network protection control.
    /// </summary>
    public static IFireshield Fireshield => fireshield ?? (fireshield = GetRequiredService<FireshieldService>());

    /// <summary>
    /// Gets the proxy instance used to manage tunnel-related notifications within the SDK provider.
    /// </summary>
    public static ITunnelNotifications Notifications => notifications ?? (notifications = GetRequiredService<TunnelNotificationProxy>());

    /// <summary>
    /// Gets the provider for accessing backend services, such as authentication and user data management.
    /// </summary>
    public static BackendProvider BackendProvider => backendProvider ?? (backendProvider = GetRequiredService<BackendProvider>());

    /// <summary>
    /// Gets the provider for accessing SDK configuration and related settings.
    /// </summary>
    public static ConfigurationProvider ConfigurationProvider => configurationProvider ?? (configurationProvider = GetRequiredService<ConfigurationProvider>());

    /// <summary>
    /// Gets a value indicating whether the SDK provider has been initialized.
    /// </summary>
    /// <remarks>Use this property to determine if the system is ready to perform operations that require
    /// prior initialization.</remarks>
    public static bool IsInitialized { get; private set; }

    /// <summary>
    /// Gets the version of the application as specified by the host application.
    /// </summary>
    public static Version AppVersion
    {
        get
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException($"{nameof(SdkProvider)} is not initialized.");
            }

            return appVersion ?? throw new InvalidOperationException($"{nameof(appVersion)} is null");
        }

        private set => appVersion = value;
    }

    /// <summary>
    /// Gets the version of the SDK assembly.
    /// </summary>
    public static Version SdkVersion => sdkVersion ?? (sdkVersion = typeof(SdkProvider).Assembly.GetName().Version);

    /// <summary>
    /// Gets the device identifier associated with the current host device.
    /// </summary>
    public static string DeviceId
    {
        get
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException($"{nameof(SdkProvider)} is not initialized.");
            }

            return deviceId ?? throw new InvalidOperationException("Device ID is null");
        }

        private set => deviceId = value;
    }

    /// <summary>
    /// Gets the name assigned to the current device instance.
    /// </summary>
    public static string? DeviceName { get; private set; }

    /// <summary>
    /// Gets the identifier of the cellular or wireless carrier associated with this device instance.
    /// </summary>
    public static string CarrierId
    {
        get
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException($"{nameof(SdkProvider)} is not initialized.");
            }

            return carrierId ?? throw new InvalidOperationException("Carrier ID is null");
        }

        private set => carrierId = value;
    }

    /// <summary>
    /// Read again from disk on every access, but the host registers it once as a singleton; a
    /// missing path, missing file, null result or load error all give a default Quirk.
    /// </summary>
    internal static Quirk Quirk
    {
        get
        {
            if (!string.IsNullOrEmpty(quirkPath) && File.Exists(quirkPath))
            {
                try
                {
                    return Quirk.Load(quirkPath) ?? new Quirk();
                }
                catch (Exception ex)
                {
                    logger?.LogError(ex, "Quirk file load failed");
                }
            }
            return new Quirk();
        }
    }

    /// <summary>
    /// The host is built on first access and never rebuilt, so builder changes made afterwards have
    /// no effect; the setup methods below check this field to refuse late calls.
    /// </summary>
    private static IHost Host => host ?? (host = hostBuilder.Build());

    /// <summary>
    /// Resolving the logger builds the host as a side effect. Quirk uses the field directly, so it
    /// logs nothing until this getter has run once.
    /// </summary>
    private static ILogger Logger
    {
        get
        {
            var result = logger;
            if (result != null)
                return result;

            result = GetRequiredService<ILoggerFactory>()
                .CreateLogger(typeof(SdkProvider).FullName ?? nameof(SdkProvider));

            logger = result;
            return result;
        }
    }

    /// <summary>
    /// Sets the file system path to the quirk file that defines workaround or compatibility behaviors.
    /// </summary>
    /// <remarks>This method must be called before any other SDK operations, as it must be done prior to
    /// initializing the SDK.</remarks>
    /// <param name="path">The path to the quirk file. Must not be null or empty.</param>
    /// <exception cref="NotSupportedException">Thrown if <see cref="SetQuirk(string)"/> is called after the host has been created.</exception>
    public static void SetQuirk(string path)
    {
        // Only host != null is checked; a path set after the host is built would never reach the
        // Quirk singleton.
        if (host != null)
        {
            throw new NotSupportedException($"Host already created. Call this before any other calls.");
        }

        quirkPath = path;
    }

    /// <summary>
    /// Configures the logging subsystem to use NLog as the logging provider.
    /// </summary>
    /// <remarks>This method must be called before any other SDK operations.</remarks>
    /// <exception cref="NotSupportedException">Thrown if <see cref="ConfigureNLogLogger"/> is called after the host has been created.</exception>
    public static void ConfigureNLogLogger()
    {
        if (host != null)
        {
            throw new NotSupportedException($"Host already created. Call this before any other calls.");
        }

        hostBuilderSetup.Add(b => b.ConfigureLogging(s => s.AddNLog()));
        hostBuilder = hostBuilder.ConfigureLogging(s => s.AddNLog());
    }

    /// <summary>
    /// Configures the logger factory used for logging throughout the application.
    /// </summary>
    /// <remarks>This method must be called before any other SDK operations, as it must be done prior to host creation.</remarks>
    /// <param name="factory">
    /// The logger factory instance to use for creating loggers. Cannot be null.
    /// </param>
    /// <exception cref="NotSupportedException">Thrown if <see cref="ConfigureLogger"/> is called after the host has been created.</exception>
    public static void ConfigureLogger(ILoggerFactory factory)
    {
        if (host != null)
        {
            throw new NotSupportedException($"Host already created. Call this before any other calls.");
        }

        // The factory is added as another ILoggerFactory registration; a single resolve returns
        // the last one registered.
        hostBuilderSetup.Add(b => b.ConfigureServices(services => services.AddSingleton(factory)));
        hostBuilder = hostBuilder.ConfigureServices(services => services.AddSingleton(factory));
    }

    /// <summary>
    /// Initializes the SDK provider with the specified backend base URI, application version, and carrier ID.
    /// </summary>
    /// <param name="baseBackendUri">The base URI of the backend service to which the SDK will connect.</param>
    /// <param name="reserveBackendUris">A list of alternative backend service URIs</param>
    /// <param name="appVersion">The version of the application using the SDK. Cannot be null.</param>
    /// <param name="carrierId">The unique identifier for the carrier associated with the device. Cannot be null or empty.</param>
    /// <param name="deviceIdParameters">Input parameters used to generate the device.</param>
    /// <param name="deviceName">The user-visible name of the device.</param>
    /// <remarks>Call this method before using any other functionality in the SDK provider. The method
    /// initializes the backend connection,application version information required for subsequent SDK operations.
    /// </remarks>
    public static void Initialize(
        [NotNull] Uri baseBackendUri,
        IEnumerable<Uri>? reserveBackendUris,
        [NotNull] Version appVersion,
        [NotNull] string carrierId,
        [NotNull] DeviceIdParameters deviceIdParameters,
        [NotNull] string? deviceName)
    {
        // Runs before anything that resolves services, so a main-module thumbprint check that
        // throws stops initialization before the host, backend, firewall or driver are touched.
        CertificateVerifier.EnsureMainModuleThumbprint();

        // GetService rather than GetRequiredService, so a null factory is passed on unchanged when
        // no logger factory is registered; this resolve is also the first Host access, which
        // builds the host and freezes SetQuirk, ConfigureNLogLogger and ConfigureLogger.
        var factory = GetService<ILoggerFactory>();

        NetworkInterfaceCatalog.RegisterLogger(factory);

        if (reserveBackendUris is not null)
        {
            BackendProvider.Initialize(baseBackendUri, reserveBackendUris, factory);
            Logger.LogDebug(
                $"Initialized Backend provider with base Backend uri: {baseBackendUri}, " +
                $"reserved Backend uris: {string.Join(", ", reserveBackendUris)}");
        }
        else
        {
            BackendProvider.Initialize(baseBackendUri, factory);
            Logger.LogDebug($"Initialized Backend provider with base Backend uri: {baseBackendUri}");
        }

        // ensure that the firewall component is initialized and enabled.
        if (firewall == null)
        {
            firewall = GetRequiredService<Firewall>();
        }

        if (!firewall.Enabled)
        {
            firewall.Enable();
        }

        // Feature modules are switched off on every Initialize, even when the firewall was already
        // enabled, so each initialization starts with no bypass, routing or guard module active.
        firewall.DisableFeatureModules();
        
        if (!string.IsNullOrEmpty(Configuration.NetFilterDriverName))
        {
            NetFilterSdkProvider.EnableNetFilter(Configuration.NetFilterDriverName);
            Logger.LogDebug("Initialized NetFilterSdk provider with driver name: " + Configuration.NetFilterDriverName);
        }

        AppVersion = appVersion;
        CarrierId = carrierId;
        // The device id is derived from the parameters together with the carrier id, so a
        // different carrier id yields a different DeviceId for the same device.
        DeviceId = deviceIdParameters.GetDeviceIdForBackend(carrierId);
        DeviceName = deviceName;

        // Remote configuration is loaded last, after AppVersion, CarrierId and DeviceId are
        // assigned; moving it earlier would run it before those values are set.
        ConfigurationProvider.Initialize();

        // Set only after every step succeeds; if any step throws, the getters that check
        // IsInitialized keep throwing, but the host and the services it already created are kept,
        // and the next call reuses them.
        IsInitialized = true;

        Logger.LogDebug($"Initialized SDK provider with App Version: {appVersion}, Carrier ID: {carrierId}, Device ID: {DeviceId}, Device Name: {DeviceName}");
    }

    /// <summary>
    /// Initializes the SDK provider with the specified backend URL, application version, carrier identifier, and device information.
    /// </summary>
    /// <param name="baseBackendUri">
    /// The base URI of the backend service to which the SDK will connect.
    /// </param>
    /// <param name="reserveBackendUris">
    /// A list of alternative backend service URIs
    /// </param>
    /// <param name="appVersion">
    /// The version of the application integrating the SDK. This value is used for analytics, feature availability checks, and compatibility management.
    /// </param>
    /// <param name="carrierId">
    /// The unique identifier of the carrier associated with the device. This identifier is used to associate the device with the correct telecom provider for backend operations and support.
    /// </param>
    /// <param name="deviceIdParameters">Input parameters used to generate the device.</param>
    /// <param name="deviceName">
    /// The user-visible name of the device. This is displayed in administration interfaces for easier device identification and management. Optional.
    /// </param>
    public static void Initialize(
        string netFilterDriverName,
        Uri baseBackendUri,
        IEnumerable<Uri>? reserveBackendUris,
        [NotNull] string commonDataPath,
        [NotNull] string binaryToolsSubdirectory,
        Version appVersion,
        string carrierId,
        [NotNull] DeviceIdParameters deviceIdParameters,
        string? deviceName)
    {
        // Same thumbprint check as the other overload; it has to come before Configuration is
        // changed below so that a throw leaves the shared settings as they were.
        CertificateVerifier.EnsureMainModuleThumbprint();

        // The data path and tool layout are written into the shared Configuration before any
        // service is resolved, because BackendConfigurationProvider and other singletons read this
        // same instance when the host builds them.
        Configuration
            .SetApplicationCommonDataPath(commonDataPath)
            .SetBinaryToolsDirectoryLayout(binaryToolsSubdirectory);

        // Stored before the firewall step so the NetFilter check below sees it; null or empty
        // skips the driver entirely.
        Configuration.NetFilterDriverName = netFilterDriverName;

        if (reserveBackendUris is not null)
        {
            // This overload passes no logger factory to the backend provider, unlike the other
            // Initialize, which passes whatever the host resolved.
            BackendProvider.Initialize(baseBackendUri, reserveBackendUris, loggerFactory: null);
            Logger.LogDebug(
                $"Initialized Backend provider with base Backend uri: {baseBackendUri}, " +
                $"reserved Backend uris: {string.Join(", ", reserveBackendUris)}");
        }
        else
        {
            BackendProvider.Initialize(baseBackendUri, loggerFactory: null);
            Logger.LogDebug($"Initialized Backend provider with base Backend uri: {baseBackendUri}");
        }

        // ensure that the firewall component is initialized and enabled.
        if (firewall == null)
        {
            // Writes the cached field directly, so later reads of Firewall return this same
            // singleton instead of resolving again.
            firewall = GetRequiredService<Firewall>();
        }

        if (!firewall.Enabled)
        {
            firewall.Enable();
        }

        firewall.DisableFeatureModules();

        if (!string.IsNullOrEmpty(Configuration.NetFilterDriverName))
        {
            NetFilterSdkProvider.EnableNetFilter(Configuration.NetFilterDriverName);
            Logger.LogDebug("Initialized NetFilterSdk provider with driver name: " + Configuration.NetFilterDriverName);
        }

        AppVersion = appVersion;
        CarrierId = carrierId;
        DeviceId = deviceIdParameters.GetDeviceIdForBackend(carrierId);
        DeviceName = deviceName;

        ConfigurationProvider.Initialize();

        IsInitialized = true;

        Logger.LogDebug($"Initialized SDK provider with App Version: {appVersion}, Carrier ID: {carrierId}, Device ID: {DeviceId}, Device Name: {DeviceName}");
    }
    
    /// <summary>
    /// Deinitializes the SDK
    /// </summary>
    public static void Deinitialize()
    {
        // Disposes the host, and with it the singleton services it owns, only once per
        // initialization. The host field and the cached provider fields are cleared and the
        // builder is recreated, so a later Initialize builds a new host.
        if (IsInitialized)
        {
            Host.Dispose();
            host = null;
            logger = null;
            backendProvider = null;
            configurationProvider = null;
            notifications = null;
            tunnelProvider = null;
            netFilterSdkProvider = null;
            firewall = null;
            fireshield = null;
            hostBuilder = new HostBuilder().ConfigureServices(RegisterTypes);
            foreach (var setup in hostBuilderSetup)
            {
                hostBuilder = setup(hostBuilder);
            }
            IsInitialized = false;
        }
    }

    /// <summary>
    /// Configures the DLL search path for the current process by updating system directories, removing the current
    /// working directory, and setting the default DLL directory.
    /// </summary>
    /// <remarks>This method should be called early during application startup. Changing the DLL search path
    /// can affect how applications locate dependencies, which may impact loading of native libraries and third-party
    /// components. Any exceptions encountered during configuration are logged and ignored to allow the application to
    /// continue running.</remarks>
    public static void ConfigureDllSearchPath()
    {
        // Reading Logger may build the host, so this method also locks out the pre-host
        // configuration calls.
        var logger = Logger;

        try
        {
            // The buffer holds 256 characters. A return value of 0 or less means failure; a longer
            // system path would give a larger return value and is not checked.
            var sb = new StringBuilder(MAX_PATH);
            var result = UnsafeNativeMethods.GetSystemDirectory(sb, MAX_PATH);
            if (result <= 0)
            {
                logger?.LogError("Unable to find system directory.");
                return;
            }

            // PATH is replaced, not appended to, by the system directory alone, so child processes
            // and later lookups by PATH see only that directory.
            Environment.SetEnvironmentVariable("PATH", sb.ToString());

            // 0x1000 limits default native library lookup to the application directory, the system
            // directory and directories added explicitly; later failures are logged and the next
            // step still runs.
            var ok = UnsafeNativeMethods.SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
            if (!ok)
            {
                logger?.LogError("Something went wrong while setting default DLL directories.");
            }

            // Passing an empty string removes the current working directory from the search order;
            // the next call then adds the binary tools directory in its place.
            ok = UnsafeNativeMethods.SetDllDirectory(String.Empty);
            if (!ok)
            {
                logger?.LogError("Something went wrong while removing current working directory (CWD) from DLL search path.");
            }

            // Has an effect only if the tools layout was set first, for example by the second
            // Initialize overload; otherwise the default from Configuration is used.
            ok = UnsafeNativeMethods.SetDllDirectory(Configuration.BinaryToolsDirectoryFullPath);
            if (!ok)
            {
                logger?.LogError("Something went wrong while setting DLL directory.");
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "An error occurred during DLL search path configuration.");
        }
    }
    
    /// <summary>
    /// Clears existing data after a crash and ends existing connection hanging due a crash.
    /// </summary>
    /// <remarks>
    /// Should be performed before initialize.
    /// </remarks>
    public static void ClearAfterCrash()
    {
        // Resolving services builds the host, so calling this first locks out the logging and
        // quirk setup methods.
        var config = GetRequiredService<SdkConfiguration>();
        var crashStorage =  GetRequiredService<CrashStorage>();
        
        crashStorage.ClearAfterCrash(config);
    }

    internal static T GetRequiredService<T>() where T : notnull
    {
        return Host.Services.GetRequiredService<T>();
    }
    
    internal static T? GetService<T>()
    {
        return Host.Services.GetService<T>();
    }

    private static void RegisterTypes(IServiceCollection services)
    {
        services
            .AddTransient<MelraDor>()
            .AddTransient<HydraTunnel>()
            .AddTransient<VpnProcessHandler>()
            .AddTransient<OpenVpnTunnel>()
            .AddTransient<WireguardTunnel>()
            .AddTransient<IPsecTunnel>()
            .AddTransient<Model.Common.BackgroundQueue>();

        // The Quirk lambda runs once, when the first consumer resolves it, so it reads whatever
        // quirkPath holds at that moment.
        services
            .AddSingleton<IDnsResolver, DnsResolver>()
            .AddSingleton(s => CrashStorage.Load(s.GetRequiredService<SdkConfiguration>(), s.GetRequiredService<ILogger<CrashStorage>>()) )
            .AddSingleton(Configuration)
            .AddSingleton(s => Quirk)
            .AddSingleton<FireshieldService>()
            .AddSingleton<ReportFileManager>()
            .AddSingleton<IReportSender, ReportSender>()
            .AddSingleton<INetworkAvailabilityTester, NetworkAvailabilityTester>()
            .AddSingleton<ConnectionTrackingService>()
            .AddSingleton<TunnelNotificationProxy>()
            .AddSingleton<TunnelProvider>()
            .AddSingleton<DnsPacketParser>();
        
        services
            .AddTransient<BypassStaticRouteService>()
            .AddTransient<RouteViaVpnStaticRouteService>();
        
        services
            .AddSingleton<TunnelRoutingService>();

        services.AddSingleton<NetworkInterfaceConfigurationManager>();
        services.AddSingleton<RemoteConfigurationService>();

        services
            .AddSingleton<IFilteringRuleConsumer, NetFilterSdkFilteringRuleConsumer>()
            .AddSingleton<Firewall>()
            .AddSingleton<NetFilterSdkService>()
            .AddSingleton<NetFilterLoader>()
            .AddSingleton<IFilteringThreadEventsInternal, FilteringThreadEventsMediator>()
            .AddSingleton<ITcpEventsInternal, TcpEventsMediator>()
            .AddSingleton<IUdpEventsInternal, UdpEventsMediator>()
            .AddSingleton<IIPEventsInternal, IPEventsMediator>()
            .AddSingleton<IDnsEventsInternal, DnsEventsMediator>()
            .AddSingleton<NetFilterSdkParameters>()
            .AddSingleton<IFilteringRuleConverter<NF_RULE_EX>, NetFilterSdkFilteringRuleConverter>()
            .AddSingleton<IBindingRuleConsumer, NetFilterSdkBindingRuleConsumer>()
            .AddSingleton<IBindingRuleConverter<NF_BINDING_RULE>, NetFilterSdkBindingRuleConverter>();

        services.AddSingleton<IFirewallModuleContext, DefaultFirewallModuleContext>();
        services.AddSingleton<IFilteringRuleBuilderFactory, DefaultRuleBuilderFactory>();
        services.AddSingleton<IBindingRuleBuilderFactory, DefaultRuleBuilderFactory>();

        services.AddSingleton<AutoBypassProcessesFirewallModule>();
        services.AddSingleton<AutoBypassDomainsFirewallModule>();
        services.AddSingleton<ManualBypassProcessesFirewallModule>();
        services.AddSingleton<ManualBypassDomainsFirewallModule>();
        services.AddSingleton<RouteViaVpnProcessesFirewallModule>();
        services.AddSingleton<RouteViaVpnDomainsFirewallModule>();
        services.AddSingleton<TunnelDnsWatcherModule>();

        services.AddSingleton<UltimateGuardSubLayer>();
        services.AddSingleton<UltimateGuard>();

        services.AddSingleton<UltimateGuardKillSwitchFirewallModule>();
        services.AddSingleton<UltimateGuardPreventIPLeakFirewallModule>();
        services.AddSingleton<UltimateGuardLocalNetworkFirewallModule>();

        services.AddSingleton(s => new NetFilterSdkProvider(
            s.GetRequiredService<NetFilterSdkService>(), 
            s.GetRequiredService<NetFilterSdkParameters>()));

        services.AddSingleton<ThrottlingModule>();

        services.AddSingleton<DnsMonitorModule>();

        // Backend Provider
        services.AddSingleton(s => new BackendConfigurationProvider(
            Configuration, 
            s.GetRequiredService<ILogger<BackendConfigurationProvider>>()));

        services.AddSingleton(s=> new BackendProvider(
            s.GetRequiredService<ILogger<BackendProvider>>(),
            s.GetRequiredService<BackendConfigurationProvider>(),
            s.GetRequiredService<IDnsResolver>()));

        // IBackendService comes from the BackendProvider singleton when it is first resolved, so
        // it should be resolved only after BackendProvider.Initialize has run.
        services.AddSingleton<IBackendService>(s => s.GetRequiredService<BackendProvider>().BackendService);

        RegisterConfigurationServices(services);
    }

    /// <summary>
    /// Registered as singletons, so ConfigurationProvider and its cache and services are shared
    /// within the one host.
    /// </summary>
    private static IServiceCollection RegisterConfigurationServices(this IServiceCollection services)
    {
        services.AddSingleton<ConfigurationCache>();

        services.AddSingleton<UnifiedConfigurationDistributionApi>();

        services.AddSingleton<ConfigRequestTrackingService>();
        services.AddSingleton<ConfigAuthTrackingService>();

        services.AddSingleton<ConfigurationBackendService>();
        services.AddSingleton<ConfigurationAuthenticationService>();

        services.AddSingleton(s=> new ConfigurationProvider(
            s.GetRequiredService<ILogger<ConfigurationProvider>>(),
            s.GetRequiredService<ConfigurationCache>(),
            s.GetRequiredService<ConfigurationBackendService>(),
            s.GetRequiredService<ConfigurationAuthenticationService>()));

        return services;
    }
}
