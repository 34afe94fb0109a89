using UnifiedSDK.Core.Model.Enums;
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Represents the data necessary to instruct the service to activate a Hydra/OpenVPN tunnel.
    /// </summary>
    [Serializable]
    public class Credentials
    {
        /// <summary>
        /// Client IP.
        /// </summary>
        public string ClientIp { get; set; }
        /// <summary>
        /// The time at which the credentials were created.
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// The time at which the credentials will be revoked (at / after this time).
        /// </summary>
        public DateTime ExpireTime { get; set; }
        /// <summary>
        /// Gets the certificate to be provided to Hydra or OpenVPN depending on which is being used.
        /// </summary>
        public string Certificate
        {
            // Get-only, so Newtonsoft writes it into JSON output but never reads it back, and
            // XmlSerializer skips it; certificates are stored through HydraCertificate or
            // OpenVpnCertificate.
            get
            {
                // A non-empty Hydra certificate always wins, whatever Protocol is set to; an empty
                // string counts as absent.
                if (!string.IsNullOrEmpty(this.HydraCertificate))
                    return this.HydraCertificate;
                // Returned as stored, so this is null or empty when neither certificate is set.
                return this.OpenVpnCertificate;
            }
        }
        /// <summary>
        /// Gets or sets the Hydra routes JSON.
        /// </summary>
        public string HydraRoutesJson { get; set; }
        /// <summary>
        /// Gets the Servers.
        /// </summary>
        public List<ProvidedServer> Servers { get; private set; } =
            new List<ProvidedServer>();
        /// <summary>
        /// Gets the proxy servers.
        /// </summary>
        public List<ProxyServer> ProxyServers { get; private set; } =
            new List<ProxyServer>();
        /// <summary>
        /// The username for the session
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// The password for the session
        /// </summary>
        public string UserPassword { get; set; }
        /// <summary>
        /// The optimal country.
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// Gets or sets the OpenVPN certificate.
        /// </summary>
        public string OpenVpnCertificate { get; set; }
        /// <summary>
        /// Gets or sets the Hydra certificate.
        /// </summary>
        public string HydraCertificate { get; set; }
        /// <summary>
        /// The protocol type for the current activation
        /// </summary>
        public Protocol Protocol { get; set; }
    }
}
