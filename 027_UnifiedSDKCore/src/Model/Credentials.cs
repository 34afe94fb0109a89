/*
 * Serializable holder for connection credentials: client address, creation and expiry times,
 * login, country, protocol, certificate texts, and lists of provided and proxy servers.
 */
using System;
using System.Collections.Generic;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class Credentials
    {
        public Credentials()
        {
            // Both lists start empty so callers can add to them at once, and their private setters
            // keep outside code from swapping in other list instances.
            Servers = new List<ProvidedServer>();
            ProxyServers = new List<ProxyServer>();
        }

        public string ClientIp { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ExpireTime { get; set; }

        /// <summary>
        /// Prefers HydraCertificate when it is neither null nor empty and otherwise returns
        /// OpenVpnCertificate, which may itself be null; for example, Hydra "" and OpenVpn "abc"
        /// gives "abc".
        /// </summary>
        public string Certificate
        {
            get
            {
                if (!string.IsNullOrEmpty(HydraCertificate))
                {
                    return HydraCertificate;
                }

                return OpenVpnCertificate;
            }
        }

        public List<ProvidedServer> Servers { get; private set; }

        public List<ProxyServer> ProxyServers { get; private set; }

        public string HydraRoutesJson { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public string Country { get; set; }

        public string OpenVpnCertificate { get; set; }

        public string HydraCertificate { get; set; }

        public Protocol Protocol { get; set; }
    }
}
