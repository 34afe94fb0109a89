/*
 * Holds the connection settings for an IPsec partner connection that takes its server and
 * credentials from a connection attempt's prerequisites. The constructor only stores the
 * prerequisites. LoadConfiguration must then be called to fill in Options, Properties,
 * credentials, domain and discovery configuration. It sets IsInitialized as its last step.
 */
using Foundation.Annotations;
using Foundation.Backend.UnifiedSdk.NodeDiscovery;
using Foundation.Common.Networking;
using Foundation.UnifiedAuthentication.Vpn;
using Foundation.Vpn.Identity;
using System.Linq;
using Foundation.Common;

namespace Foundation.Vpn.Ipsec.Partner
{
    internal class IpsecPartnerConnectionConfiguration : IpsecConnectionConfiguration
    {
        private readonly ConnectionAttemptPrerequisitesResult _prerequisites;

        internal IpsecPartnerConnectionConfiguration(
            IAuthorizationStringBuilderFactory authorizationStringBuilderFactory,
            IpsecServerCatalog serverCatalog,
            NetworkAdapter adapterToUse,
            ConnectionAttemptPrerequisitesResult prerequisites,
            ConnectionDiagnostics connectionDiagnostics)
            : base(authorizationStringBuilderFactory, serverCatalog, adapterToUse, connectionDiagnostics)
        {
            Check.NotNull(serverCatalog, nameof(serverCatalog));
            Check.NotNull(prerequisites, nameof(prerequisites));
            _prerequisites = prerequisites;
        }

        public ConnectionAttemptPrerequisitesResult Prerequisites => _prerequisites;

        /// <summary>
        /// Has a value only after LoadConfiguration; it is null when the discovery result is not an
        /// IPsec one or lists no servers.
        /// </summary>
        public Foundation.Backend.UnifiedSdk.NodeDiscovery.ProvidedServer Server { get; private set; }

        public void LoadConfiguration(VpnOptions options, VpnConnectionProperties properties)
        {
            Check.NotNull(options, nameof(options));
            Check.NotNull(properties, nameof(properties));

            Options = options;
            Properties = properties;

            // If Parameters is null or holds another result type, Server is left as it was: null
            // on the first call, or the previous value on a repeat call.
            if (Prerequisites.Parameters?.NodeDiscoveryResult is IpsecVpnNodeDiscoveryResult ipsecNodeDiscoveryResult)
            {
                // A null or empty server list yields null.
                Server = ipsecNodeDiscoveryResult.ProvidedServers?.FirstOrDefault();
            }

            SetCredentials(Prerequisites.Parameters?.Credentials);
            // The address is parsed as a relative Uri, so a bare host name is accepted, while a
            // string with a scheme makes the constructor throw UriFormatException.
            SetDomain(Server == null ? null : new System.Uri(Server.Address, System.UriKind.Relative));
            Configuration = new VpnServiceDiscoveryConfiguration
            {
                UnifiedSd = true
            };
            // Set last, so a throw in any earlier step leaves the instance marked uninitialized
            // even though Options and Properties may already be assigned.
            IsInitialized = true;
        }
    }
}
