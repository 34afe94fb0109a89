/*
 * Sets up IPSec VPN connections over IKEv2 through the RAS wrappers. CreateConnectionAttemptAsync
 * turns VpnOptions into an IpsecConnectionConfiguration. ConnectAsync takes that configuration
 * back, starts the required Windows services and replaces the dial entry. It then dials, confirms
 * the new handle among the active connections, writes one connection log entry and returns an
 * IpsecConnection. All instances for the same product share one dial entry named after the
 * product's canonical name. Each connect removes that entry first, and the returned connection
 * receives DeleteDialEntry to remove it again later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Networking;
using Foundation.Networking;
using Foundation.Sdk;
using Foundation.Sdk.Features;
using Foundation.Vpn.Identity;
using Foundation.Vpn.Ipsec.Ras;
using Foundation.Vpn.Reporting;
using NLog;

namespace Foundation.Vpn.Ipsec
{
    /// <summary>
    /// Subclasses can adjust behaviour through the virtual methods, the ValidateBeforeConnect hook
    /// and the protected accessors.
    /// </summary>
    internal class IpsecProtocol : IVpnProtocol
    {
        /// <summary>
        /// The same "(IKEv2)" and "RasAgileVpn" values are also written as literals in
        /// GetNetworkAdapters, CreateDialEntry and RequiredServicesToStart, so changing a constant
        /// alone does not change those lookups.
        /// </summary>
        public const string DeviceName = "(IKEv2)";
        public const string ProtocolName = "IPSec";
        public const string AdapterServiceName = "RasAgileVpn";
        /// <summary>
        /// UDP 500 is the standard IKE port; it is reported in every connection log entry.
        /// </summary>
        public const int Port = 500;

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IRasFactory rasFactory;
        private readonly INetworkInterfaceCatalog networkInterfaceCatalog;
        private readonly IFeatureManager featureManager;
        private readonly IEntryCatalog entryCatalog;
        private readonly IAuthorizationStringBuilderFactory authorizationStringBuilderFactory;
        private readonly IpsecServerCatalog serverCatalog;
        private readonly IIpsecConsumeFirewallRules firewallRules;
        /// <summary>
        /// This is the name of the single dial entry this class creates, looks up and deletes.
        /// </summary>
        private readonly string profileName;
        /// <summary>
        /// Its value matches the literal returned by Name.
        /// </summary>
        private readonly string connectionProtocolName = "IPSec";

        public IpsecProtocol(
            IAuthorizationStringBuilderFactory authorizationStringBuilderFactory,
            IpsecServerCatalog serverCatalog,
            IRasFactory rasFactory,
            INetworkInterfaceCatalog networkInterfaceCatalog,
            IProductInstance productInstance,
            IFeatureManager featureManager,
            IIpsecConsumeFirewallRules firewallRules)
        {
            Check.NotNull(authorizationStringBuilderFactory, nameof(authorizationStringBuilderFactory));
            Check.NotNull(serverCatalog, nameof(serverCatalog));
            Check.NotNull(rasFactory, nameof(rasFactory));
            Check.NotNull(networkInterfaceCatalog, nameof(networkInterfaceCatalog));
            Check.NotNull(productInstance, nameof(productInstance));
            Check.NotNull(featureManager, nameof(featureManager));
            Check.NotNull(firewallRules, nameof(firewallRules));

            this.authorizationStringBuilderFactory = authorizationStringBuilderFactory;
            this.serverCatalog = serverCatalog;
            this.rasFactory = rasFactory;
            this.networkInterfaceCatalog = networkInterfaceCatalog;
            this.featureManager = featureManager;

            // The catalog is created once and reused for every add, lookup and remove of the dial
            // entry.
            entryCatalog = this.rasFactory.CreateEntryCatalog();

            profileName = productInstance.PrimaryCanonicalName;
            this.firewallRules = firewallRules;
        }

        protected IAuthorizationStringBuilderFactory AuthorizationStringBuilderFactory
        {
            get { return authorizationStringBuilderFactory; }
        }

        protected IpsecServerCatalog ServerCatalog
        {
            get { return serverCatalog; }
        }

        protected IIpsecConsumeFirewallRules FirewallRules
        {
            get { return firewallRules; }
        }

        protected string ProfileName
        {
            get { return profileName; }
        }

        public string Name
        {
            get { return "IPSec"; }
        }

        public string ConnectionProtocolName
        {
            get { return connectionProtocolName; }
        }

        private static IVpnConnectionLogConsumer FillConnectionLog(IVpnConnectionLogConsumer connectionLogConsumer, Uri serverDomain, IConnection connection = null)
        {
            var serverAddress = GetIpAddress(connection);

            int permissionFlag = connection != null ? 0 : 1;
            connectionLogConsumer.AddEntry(new VpnConnectionLogEntry(serverDomain.OriginalString, serverAddress, Port, permissionFlag, 0));

            return connectionLogConsumer;
        }

        /// <summary>
        /// Called at the start of every ConnectAsync, before any dial entry is touched.
        /// </summary>
        protected static void EnsureRequiredServicesRunning()
        {
            foreach (var service in RequiredServicesToStart())
            {
                ServiceConfiguration.EnsureServiceStarted(service);
            }
        }

        /// <summary>
        /// The result must be passed unchanged to ConnectAsync, which casts it back to
        /// IpsecConnectionConfiguration.
        /// </summary>
        public virtual async Task<IVpnConnectionAttemptInfo> CreateConnectionAttemptAsync(Guid attemptID, VpnOptions options, Reason reason)
        {
            Check.NotNull(options, nameof(options));
            Check.NotNull(reason, nameof(reason));

            var connectionProperties = new VpnConnectionProperties(attemptID)
            {
                Reason = reason,
                BackendMode = VpnBackendMode.Unsecured,
                RoutesSource = VpnRoutesSource.LocalMatchingOptionsAndRemote
            };

            // If no IKEv2 adapter matches, the configuration gets NetworkAdapter.EmptyAdapter
            // instead of failing.
            var networkAdapters = await GetNetworkAdapters();
            var configuration = new IpsecConnectionConfiguration(
                AuthorizationStringBuilderFactory,
                ServerCatalog,
                networkAdapters.FirstOrDefault() ?? NetworkAdapter.EmptyAdapter,
                new ConnectionDiagnostics());

            // Loading runs with CancellationToken.None, so it cannot be cancelled from here.
            await configuration.LoadConfigurationAsync(options, connectionProperties, CancellationToken.None).ConfigureAwait(false);
            return configuration;
        }

        /// <summary>
        /// IPSec is reported as available unconditionally; no service or adapter check is made.
        /// </summary>
        public Task<bool> IsAvailable()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The default does nothing. It runs after the cancellation check and before the old dial
        /// entry is removed.
        /// </summary>
        protected virtual void ValidateBeforeConnect(IVpnConnectionAttemptInfo connectionAttemptInfo)
        {

        }

        public virtual async Task<IVpnConnection> ConnectAsync(IVpnConnectionAttemptInfo connectionAttemptInfo, IVpnConnectionLogConsumer connectionLogConsumer, IVpnOperationDurationTracker durationMeter, CancellationToken cancellationToken)
        {
            Check.NotNull(connectionAttemptInfo, nameof(connectionAttemptInfo));
            Check.NotNull(connectionLogConsumer, nameof(connectionLogConsumer));

            EnsureRequiredServicesRunning();

            // A configuration that did not come from CreateConnectionAttemptAsync makes this cast
            // throw InvalidCastException.
            var ipSecConnectionInfo = (IpsecConnectionConfiguration)connectionAttemptInfo;

            cancellationToken.ThrowIfCancellationRequested();
            durationMeter.TrackOperationStart("PrepareForConnection");
            ValidateBeforeConnect(connectionAttemptInfo);

            // Any existing entry and its live connection are removed before a fresh entry is
            // created for this domain.
            IEntry entry = await EnsureDialEntry(ipSecConnectionInfo.Domain).ConfigureAwait(false);

            try
            {
                // The dialer is disposed when this block exits, including after the return below.
                using (var dialer = new Dialer(rasFactory))
                {
                    ConnectionHandle handle;

                    cancellationToken.ThrowIfCancellationRequested();
                    durationMeter.TrackOperationStart("ConnectAsync");
                    handle = await dialer.DialAsync(entry, ipSecConnectionInfo.Credentials, cancellationToken).ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();
                    durationMeter.TrackOperationStart("FindConnectionByHandle");
                    // The handle from the dial is matched against the active connections, so a
                    // dial that returned but left no live connection is treated as a failure.
                    var connection = rasFactory.CreateConnectionCatalog().EnumerateActiveConnections().FirstOrDefault(activeConnection => activeConnection.Handle == handle);
                    if (connection == null)
                    {
                        throw new VpnException("Unable to confirm VPN connection is up!");
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    durationMeter.TrackOperationStart("FillConnectionLog");
                    FillConnectionLog(connectionLogConsumer, ipSecConnectionInfo.Domain, connection);
                    // DeleteDialEntry is handed over so that disconnecting the returned connection
                    // can remove the dial entry.
                    return new IpsecConnection(rasFactory, connection, networkInterfaceCatalog,
                        DeleteDialEntry,
                        connectionAttemptInfo,
                        FirewallRules);
                }
            }
            catch (Exception)
            {
                // Cancellation, dial errors and the failed handle lookup all end up here. A
                // failure entry is logged, and the dial entry is removed before the exception is
                // rethrown.
                FillConnectionLog(connectionLogConsumer, ipSecConnectionInfo.Domain);
                await RemoveDialEntry().ConfigureAwait(false);
                throw;
            }
            finally
            {
                // The log consumer is completed on both success and failure once the try block has
                // been entered.
                connectionLogConsumer.Complete();
            }
        }

        /// <summary>
        /// EnsureRequiredServicesRunning starts these services in the order they are yielded.
        /// </summary>
        internal static IEnumerable<string> RequiredServicesToStart()
        {
            yield return "IKEEXT";
            yield return "RasMan";
            yield return "RasAgileVpn";
        }

        protected static async Task<IEnumerable<NetworkAdapter>> GetNetworkAdapters()
        {
            // An adapter counts as IKEv2 if either its service name or its display name matches,
            // so renamed adapters can still be found.
            return await NetworkAdapterManager.EnumerateNetworkAdapters(adapter => adapter.ServiceName == "RasAgileVpn" || adapter.Name.Contains("(IKEv2)")).ConfigureAwait(false);
        }

        /// <summary>
        /// RasException is converted to VpnException, so ConnectAsync callers see the VPN error
        /// type for entry setup failures.
        /// </summary>
        private async Task<IEntry> EnsureDialEntry(Uri serverDomain)
        {
            try
            {
                await RemoveDialEntry().ConfigureAwait(false);

                return CreateDialEntry(serverDomain);
            }
            catch (RasException ex)
            {
                throw ex.ToVpnException();
            }
        }

        private IEntry CreateDialEntry(Uri serverDomain)
        {
            Logger.Trace("Creating profile with name=" + ProfileName);
            // The flag works in reverse: enabling "VpnDtlsBackendUnavailable" passes false to
            // AddVpnEntry.
            bool backendAvailable = !featureManager.IsFeatureEnabled((FeatureKey)"VpnDtlsBackendUnavailable");
            return entryCatalog.AddVpnEntry(ProfileName, "(IKEv2)", serverDomain, backendAvailable);
        }

        private async Task RemoveDialEntry()
        {
            // If no entry with the profile name exists, nothing is hung up or removed.
            if (entryCatalog.TryGetEntry(ProfileName, out var activeEntry))
            {
                // Only a connection made through this entry's id is hung up, and the hang-up is
                // awaited before the entry is deleted.
                var activeConnection = rasFactory.CreateConnectionCatalog().EnumerateActiveConnections().FirstOrDefault(connection => connection.EntryId == activeEntry.Id);
                if (activeConnection != null)
                {
                    Logger.Trace("Hanging up connection with name=" + ProfileName);
                    await activeConnection.HangUp().ConfigureAwait(false);
                }
                Logger.Trace("Deleting profile with name=" + ProfileName);
                entryCatalog.RemoveEntry(ProfileName);
            }
        }

        /// <summary>
        /// The cleanup callback given to IpsecConnection. It logs RasException as a warning instead
        /// of throwing; any other exception still propagates.
        /// </summary>
        private async Task DeleteDialEntry()
        {
            try
            {
                await RemoveDialEntry().ConfigureAwait(false);
            }
            catch (RasException ex)
            {
                Logger.Warn(ex, "Unable to delete dial entry");
            }
        }

        private static IPAddress GetIpAddress(IConnection connection)
        {
            try
            {
                return connection?.RemoteEndPoint ?? IPAddress.Any;
            }
            catch (RasException)
            {
                return IPAddress.Any;
            }
        }
    }
}
