/*
 * Servers handed to a client, with its address, validity window and proxy servers, built by
 * CredentialsConverter when the JSON holds WireGuardClientPrivateKey.
 */
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Core.Model
{
    [Serializable]
    public class ProvidedServers : Credentials
    {
        public string ClientIp { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ExpireTime { get; set; }
        /// <summary>
        /// Prefers the Hydra certificate and falls back to the OpenVPN one, so it is null only when
        /// both are null.
        /// </summary>
        public string Certificate => HydraCertificate ?? OpenVpnCertificate;
        public List<ProvidedServer> Servers { get; private set; }
        public List<ProxyServer> ProxyServers { get; private set; }
        public string HydraRoutes { get; set; }

        /// <summary>
        /// Both lists start empty, never null.
        /// </summary>
        public ProvidedServers()
        {
            Servers = new List<ProvidedServer>();
            ProxyServers = new List<ProxyServer>();
        }
    }
}
