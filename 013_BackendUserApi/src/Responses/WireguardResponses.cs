using System.Runtime.Serialization;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// A WireGuard session opened on a node: where to connect, the tunnel address, the node's key,
    /// and how many seconds the session lives unless it is updated.
    /// </summary>
    [DataContract]
    public class WireguardConnectResponse : BaseBackendResponse
    {
        [DataMember(Name = "session_id")]
        public string SessionId { get; internal set; }

        [DataMember(Name = "connect_ip")]
        public string ConnectIP { get; internal set; }

        [DataMember(Name = "connect_port")]
        public int ConnectPort { get; internal set; }

        [DataMember(Name = "internal_ip")]
        public string InternalIP { get; internal set; }

        [DataMember(Name = "server_public_key")]
        public string ServerPublicKey { get; internal set; }

        [DataMember(Name = "ttl")]
        public int TTL { get; internal set; }
    }

    [DataContract]
    public class WireguardUpdateResponse : BaseBackendResponse
    {
        [DataMember(Name = "ttl")]
        public int TTL { get; internal set; }
    }

    /// <summary>
    /// Answer of the long-polling watch; Result tells whether the session still runs.
    /// </summary>
    [DataContract]
    public class WireguardWatchResponse : BaseBackendResponse
    {
    }
}
