using System.Runtime.Serialization;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;

namespace Backend.UserApi.Model.Provide
{
    /// <summary>
    /// One VPN node handed out by provide. Address is what the client connects to (a host name or
    /// host:port); IPv4/IPv6 are its literal addresses when the backend knows them.
    /// </summary>
    [DataContract]
    public class ProvidedServer
    {
        public ProvidedServer() { }

        public ProvidedServer(string address, string ipv4, string ipv6, string country, string name, int port)
        {
            Address = address;
            IPv4 = ipv4;
            IPv6 = ipv6;
            Country = country;
            Name = name;
            Port = port;
        }

        [DataMember(Name = "address")]
        [StringifyIncluded]
        public string Address { get; internal set; }

        [DataMember(Name = "ip4")]
        [StringifyIncluded]
        public string IPv4 { get; internal set; }

        [DataMember(Name = "ip6")]
        [StringifyIncluded]
        public string IPv6 { get; internal set; }

        [DataMember(Name = "country")]
        [StringifyIncluded]
        public string Country { get; internal set; }

        [DataMember(Name = "name")]
        [StringifyIncluded]
        public string Name { get; internal set; }

        [DataMember(Name = "port")]
        [StringifyIncluded]
        public int Port { get; internal set; }

        [DataMember(Name = "labels")]
        public ServerLabels Labels { get; internal set; }

        public override string ToString()
        {
            var attributes = this.AttributesToString();
            return "object{" + attributes + "}";
        }
    }

    [DataContract]
    public class ServerLabels
    {
        [DataMember(Name = "city")]
        public string City { get; internal set; }

        [DataMember(Name = "country")]
        public string Country { get; internal set; }

        [DataMember(Name = "state")]
        public string State { get; internal set; }
    }

    /// <summary>
    /// The Hydra configuration patch that comes with provide, and its version; the client sends the
    /// version back so the backend leaves the patch out when it did not change.
    /// </summary>
    [DataContract]
    public class ProvideConfig
    {
        [DataMember(Name = "version")]
        public string Version { get; internal set; }

        [DataMember(Name = "data")]
        public string Data { get; internal set; }
    }
}
