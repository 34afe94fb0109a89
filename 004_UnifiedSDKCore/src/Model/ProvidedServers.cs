/*
 * Credentials shape that CredentialConverter picks when JSON carries a "ClientIp" key.
 */
namespace UnifiedSDK.Core.Model
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class ProvidedServers : Credentials
    {
        public string ClientIp { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ExpireTime { get; set; }

        /// <summary>
        /// Uses HydraCertificate, falling back to OpenVpnCertificate only when it is null.
        /// </summary>
        public string Certificate => this.HydraCertificate ?? this.OpenVpnCertificate;

        /// <summary>
        /// Both server lists start empty rather than null.
        /// </summary>
        public List<ProvidedServer> Servers { get; private set; } = new List<ProvidedServer>();

        public List<ProxyServer> ProxyServers { get; private set; } = new List<ProxyServer>();
    }
}
