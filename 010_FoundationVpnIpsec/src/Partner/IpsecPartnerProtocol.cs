/*
 * Chooses, for each IPsec partner connection attempt, between the inherited IPsec path and a
 * unified tunnel started through the SDK's TunnelProvider. CreateConnectionAttemptAsync gathers
 * authentication settings, protocol settings for the virtual location and connection
 * prerequisites. It falls back to the base attempt when a unified connection is not possible, and
 * otherwise builds an IpsecPartnerConnectionConfiguration. ConnectAsync sends an attempt to the
 * unified path only when the feature flag read at construction is on and the attempt's backend
 * mode is Ras. The unified path logs in, starts the tunnel, writes one connection log entry and
 * wraps the session, and it stops the tunnel if a later step fails.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Networking;
using Foundation.Common.Reactive;
using Foundation.Networking;
using Foundation.ServiceDiscovery.Configuration;
using Foundation.ServiceDiscovery.Configuration.UnifiedProtocols;
using Foundation.Sdk;
using Foundation.Sdk.Features;
using Foundation.UnifiedAuthentication;
using Foundation.UnifiedAuthentication.Settings;
using Foundation.UnifiedAuthentication.Vpn;
using Foundation.Vpn;
using Foundation.Vpn.Identity;
using Foundation.Vpn.Ipsec.Partner;
using Foundation.Vpn.Ipsec.Ras;
using Foundation.Vpn.Reporting;
using NLog;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec;
using static UnifiedSDK.Tunnel.SdkProvider;

namespace Foundation.Vpn.Ipsec.Partner
{
    internal class IpsecPartnerProtocol : IpsecProtocol
    {
        #region FIELDS

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IFeatureManager _featureManager;
        private readonly IUnifiedAuthenticationSettingsProvider _unifiedAuthenticationSettingsProvider;
        /// <summary>
        /// Yields unified protocol settings per virtual location; only its IpSecUnifiedEnabled
        /// value is used here.
        /// </summary>
        private readonly IServiceConfigurationDiscoverer<UnifiedProtocolsSettings> _vcmProtocolImplementationSetting;
        private readonly IUnifiedConnectionAttemptPrerequisitesService _unifiedConnectionAttemptPrerequisitesService;
        private readonly IVpnConnectionErrorReportingService _vpnConnectionErrorReportingService;
        private readonly IUnifiedAuthenticationStateService _unifiedAuthenticationStateService;

        /// <summary>
        /// Assigned only in the constructor, so a feature toggled later does not change the routing
        /// in ConnectAsync for this instance.
        /// </summary>
        private bool _featureFlag;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Protocol constructor
        /// </summary>
        public IpsecPartnerProtocol(
            IAuthorizationStringBuilderFactory authorizationStringBuilderFactory,
            IpsecServerCatalog serverCatalog,
            IRasFactory rasFactory,
            INetworkInterfaceCatalog networkInterfaceCatalog,
            IProductInstance productInstance,
            IFeatureManager featureManager,
            IIpsecConsumeFirewallRules firewallRules,
            IUnifiedAuthenticationSettingsProvider unifiedAuthenticationSettingsProvider,
            IServiceConfigurationDiscoverer<UnifiedProtocolsSettings> vpnProtocolImplementationSetting,
            IUnifiedConnectionAttemptPrerequisitesService unifiedConnectionAttemptPrerequisitesService,
            IVpnConnectionErrorReportingService vpnConnectionErrorReportingService,
            IUnifiedAuthenticationStateService unifiedAuthenticationStateService
        )
            : base(authorizationStringBuilderFactory, serverCatalog, rasFactory, networkInterfaceCatalog, productInstance, featureManager, firewallRules)
        {
            // Only the dependencies this class stores are checked here; the rest are handed to the
            // base constructor.
            Check.NotNull(featureManager, nameof(featureManager));
            Check.NotNull(unifiedAuthenticationSettingsProvider, nameof(unifiedAuthenticationSettingsProvider));
            Check.NotNull(vpnProtocolImplementationSetting, nameof(vpnProtocolImplementationSetting));
            Check.NotNull(unifiedConnectionAttemptPrerequisitesService, nameof(unifiedConnectionAttemptPrerequisitesService));
            Check.NotNull(vpnConnectionErrorReportingService, nameof(vpnConnectionErrorReportingService));
            Check.NotNull(unifiedAuthenticationStateService, nameof(unifiedAuthenticationStateService));

            _featureManager = featureManager;
            _unifiedAuthenticationSettingsProvider = unifiedAuthenticationSettingsProvider;
            _vcmProtocolImplementationSetting = vpnProtocolImplementationSetting;
            _unifiedConnectionAttemptPrerequisitesService = unifiedConnectionAttemptPrerequisitesService;
            _vpnConnectionErrorReportingService = vpnConnectionErrorReportingService;
            _unifiedAuthenticationStateService = unifiedAuthenticationStateService;

            _featureFlag = _featureManager.IsFeatureEnabled(FeatureKeys.Vpn.EntTunnelIpsecSdk);
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Returns the base attempt when prerequisites rule out a unified connection; otherwise
        /// returns a partner configuration loaded with the options and the backend mode and routes
        /// source from the prerequisites.
        /// </summary>
        public override async Task<IVpnConnectionAttemptInfo> CreateConnectionAttemptAsync(Guid attemptID, VpnOptions options, Reason reason)
        {
            Check.NotNull(options, nameof(options));
            Check.NotNull(reason, nameof(reason));

            var unifiedAuthenticationSettings = await _unifiedAuthenticationSettingsProvider.GetSettings().ConfigureAwait(false);

            // The same diagnostics instance goes to both the prerequisites call and the
            // configuration, so ValidateBeforeConnect can report what was gathered while the
            // prerequisites were resolved.
            var connectionDiagnostics = new ConnectionDiagnostics();

            // Awaits the next value emitted for this virtual location rather than a cached one.
            var unifiedProtocolsSettings = await _vcmProtocolImplementationSetting.GetObservable(options.VirtualLocation).GetNextAsync().ConfigureAwait(false);

            var prerequisites = await _unifiedConnectionAttemptPrerequisitesService.GetConnectionAttemptPrerequisites(
                unifiedAuthenticationSettings,
                options,
                reason,
                attemptID,
                connectionDiagnostics,
                Protocol.IpsecPartner,
                unifiedProtocolsSettings.IpSecUnifiedEnabled).ConfigureAwait(false);

            // A false result gives a plain attempt from the base class, and that attempt never
            // reaches the unified connect path through this method.
            if (!prerequisites.UnifiedConnectionPossible)
            {
                Logger.Trace("No unified prerequisites. Creating an old IPSEC attempt.");

                return await base.CreateConnectionAttemptAsync(attemptID, options, reason).ConfigureAwait(false);
            }

            // The first adapter is used; with no adapters, NetworkAdapter.EmptyAdapter stands in
            // so the configuration never gets null.
            var networkAdapters = await GetNetworkAdapters();

            var connectionAttemptInfo = new IpsecPartnerConnectionConfiguration(AuthorizationStringBuilderFactory,
                ServerCatalog,
                networkAdapters.FirstOrDefault() ?? NetworkAdapter.EmptyAdapter,
                prerequisites,
                connectionDiagnostics
            );

            // A unified attempt needs prerequisites.Parameters; if it is null,
            // InvalidOperationException is thrown before the configuration is loaded.
            var connectionProperties = new VpnConnectionProperties(attemptID)
            {
                Reason = reason,
                BackendMode = (prerequisites.Parameters ?? throw new InvalidOperationException()).BackendMode,
                RoutesSource = (prerequisites.Parameters ?? throw new InvalidOperationException()).RoutesSource
            };

            connectionAttemptInfo.LoadConfiguration(options, connectionProperties);

            return connectionAttemptInfo;
        }

        /// <summary>
        /// GetBackendMode casts to IpsecConnectionConfiguration, so with the flag on, an attempt of
        /// any other type throws InvalidCastException instead of falling back.
        /// </summary>
        public override async Task<IVpnConnection> ConnectAsync(IVpnConnectionAttemptInfo connectionAttemptInfo, IVpnConnectionLogConsumer connectionLogConsumer, IVpnOperationDurationTracker durationMeter, CancellationToken cancellationToken)
        {
            Check.NotNull(connectionAttemptInfo, nameof(connectionAttemptInfo));

            if (_featureFlag)
            {
                return GetBackendMode(connectionAttemptInfo) == VpnBackendMode.Ras
                    ? await UnifiedVpnConnectAsync(connectionAttemptInfo, connectionLogConsumer, durationMeter, cancellationToken).ConfigureAwait(false)
                    : await base.ConnectAsync(connectionAttemptInfo, connectionLogConsumer, durationMeter, cancellationToken).ConfigureAwait(false);
            }

            return await base.ConnectAsync(connectionAttemptInfo, connectionLogConsumer, durationMeter, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only reports and never throws. For example, a partner configuration with an empty user
        /// name and Ras backend is reported, while the same one with another backend mode, or any
        /// non-partner attempt, returns silently.
        /// </summary>
        protected override void ValidateBeforeConnect(IVpnConnectionAttemptInfo connectionAttemptInfo)
        {
            if (!(connectionAttemptInfo is IpsecPartnerConnectionConfiguration config)) return;

            if (!string.IsNullOrEmpty(config.Prerequisites.Parameters?.Credentials?.UserName)) return;
            if (config.Properties.BackendMode != VpnBackendMode.Ras) return;

            _vpnConnectionErrorReportingService.ReportInvalidConnectionAttemptError(config.ConnectionDiagnostics);
        }

        /// <summary>
        /// Expects a partner configuration, because the cast below is not guarded. It is reached
        /// from ConnectAsync only with the Ras backend mode.
        /// </summary>
        private async Task<IVpnConnection> UnifiedVpnConnectAsync(IVpnConnectionAttemptInfo connectionAttemptInfo, IVpnConnectionLogConsumer connectionLogConsumer, IVpnOperationDurationTracker durationMeter, CancellationToken cancellationToken)
        {
            Check.NotNull(connectionAttemptInfo, nameof(connectionAttemptInfo));
            Check.NotNull(connectionLogConsumer, nameof(connectionLogConsumer));
            Check.NotNull(durationMeter, nameof(durationMeter));

            var config = (IpsecPartnerConnectionConfiguration) connectionAttemptInfo;

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Login then runs with a fixed on-demand, user-interactive reason and
                // CancellationToken.None, so the caller's token cannot interrupt it.
                ValidateBeforeConnect(connectionAttemptInfo);

                // Login and create bearer token.
                var sessionInfo = await _unifiedAuthenticationStateService.Login(new Reason(Localized.OnDemandConnect, Reason.ReasonTrigger.UserInteractive), CancellationToken.None);

                // Get Parameters
                var ipsecConnectionParameters = IpsecPartnerTunnelParameters.CreateTunnelParameters(config, ProfileName, sessionInfo.AccessToken);
                // Checked again here because login ignored the token.
                cancellationToken.ThrowIfCancellationRequested();

                IPsecSession ipsecSession;

                try
                {
                    // Marks the start of the tunnel creation for duration tracking.
                    durationMeter.TrackOperationStart(Operations.Vpn.CreateConnection);
                    // Try to connect.
                    var session = await TunnelProvider.StartTunnelAsync(ipsecConnectionParameters.ToStartIPsecTunnelParameters(), cancellationToken).ConfigureAwait(false);
                    // If the session is not an IPsecSession, this yields null, and the log entry
                    // then records the failure flag 1 with endpoint IPAddress.Any.
                    ipsecSession = session as IPsecSession;
                }
                catch (TunnelException ex)
                {
                    Logger.Debug(ex, "Failed to connect to IPSEC.");
                    // Rethrown unchanged; the outer handler writes the failed log entry and wraps
                    // it in a VpnException.
                    throw;
                }

                // At this point, we're already connected to the MP.
                try
                {
                    // From here the tunnel is up, so any exception, including cancellation,
                    // reaches the handler that stops the tunnel before rethrowing.
                    cancellationToken.ThrowIfCancellationRequested();

                    durationMeter.TrackOperationStart(Operations.Vpn.CreateConnectionLog);
                    FillConnectionLog(connectionLogConsumer, config.Domain, ipsecSession);
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    return new IpsecPartnerConnection(TunnelProvider, Notifications, connectionAttemptInfo, ipsecSession, FirewallRules, _featureManager);
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Failed to complete connection establishment. Breaking the connection.");

                    await TunnelProvider.StopTunnelAsync(false).ConfigureAwait(false);

                    throw;
                }
            }
            catch (TunnelException ex)
            {
                // Records a failed entry with no session, which gives endpoint IPAddress.Any and
                // the flag 1. This also catches a TunnelException raised after the tunnel was
                // stopped above.
                FillConnectionLog(connectionLogConsumer, config.Domain, null);
                throw new VpnException(ex.Message, ex);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException)
            {
                // OperationCanceledException is not one of these types, so cancellation propagates
                // without being wrapped.
                throw new VpnException(ex.Message, ex);
            }
            finally
            {
                // Runs on success and on every failure inside the try, so the consumer is
                // completed exactly once per unified attempt.
                connectionLogConsumer.Complete();
            }
        }

        /// <summary>
        /// Adds one entry with the domain's original string, the session endpoint and the inherited
        /// Port. The fourth value is 1 without a session and 0 with one.
        /// </summary>
        private static IVpnConnectionLogConsumer FillConnectionLog(IVpnConnectionLogConsumer connectionLogConsumer, Uri serverDomain, IPsecSession ipsecSession)
        {
            var endpoint = GetEndpoint(ipsecSession);
            connectionLogConsumer.AddEntry(new VpnConnectionLogEntry(serverDomain.OriginalString, endpoint, Port, ipsecSession == null ? 1 : 0, 0));
            return connectionLogConsumer;
        }

        /// <summary>
        /// Falls back to IPAddress.Any for a null session, or when reading Endpoint throws
        /// RasException or NullReferenceException.
        /// </summary>
        private static IPAddress GetEndpoint(IPsecSession ipsecSession)
        {
            try
            {
                return ipsecSession?.Endpoint ?? IPAddress.Any;
            }
            catch (RasException)
            {
                return IPAddress.Any;
            }
            catch (NullReferenceException)
            {
                return IPAddress.Any;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for attempts that are not
        /// IpsecConnectionConfiguration.
        /// </summary>
        private static VpnBackendMode GetBackendMode(IVpnConnectionAttemptInfo e)
        {
            return ((IpsecConnectionConfiguration)e).Properties.BackendMode;
        }

        #endregion
    }
}
