using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Provide;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// VPN credentials for one protocol: user name and password, certificates, the nodes to connect
    /// to and, for Hydra, the routes and the configuration patch.
    /// </summary>
    [DataContract]
    public class ProvideResponse : CredentialsResponse
    {
        [DataMember(Name = "protocol")]
        internal string Protocol { get; set; }

        /// <summary>
        /// Null when the backend names no protocol.
        /// </summary>
        public ProtocolType ProtocolType => Protocol == null ? null : new ProtocolType(Protocol);

        [DataMember(Name = "client_ip")]
        public string ClientIp { get; internal set; }

        [DataMember(Name = "user_country")]
        public string UserCountry { get; internal set; }

        [DataMember(Name = "create_time")]
        public DateTime CreateTime { get; internal set; }

        [DataMember(Name = "hydra_cert")]
        public string HydraCertificate { get; internal set; }

        [DataMember(Name = "openvpn_cert")]
        public string OpenVpnCertificate { get; internal set; }

        [DataMember(Name = "hydra_routes")]
        public string HydraRoutesJson { get; internal set; }

        [DataMember(Name = "servers")]
        public List<ProvidedServer> ProvidedServers { get; internal set; } = new();

        [DataMember(Name = "proxies")]
        public List<ProxyServer> ProxyServers { get; internal set; } = new();

        [DataMember(Name = "config")]
        public ProvideConfig Config { get; internal set; }
    }

    /// <summary>
    /// The account's VPN user name and password and when they expire.
    /// </summary>
    [DataContract]
    public class CredentialsResponse : BaseBackendResponse
    {
        [DataMember(Name = "username")]
        public string UserName { get; internal set; }

        [DataMember(Name = "password")]
        public string Password { get; internal set; }

        [DataMember(Name = "expire_time")]
        public DateTime ExpireTime { get; internal set; }
    }
}
