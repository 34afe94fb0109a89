/*
 * Holds one proxy endpoint: its IPv4 and IPv6 addresses, port, SNI name and headers, under the
 * wire keys ip4, ip6, port, sni and headers. Setters are internal, so outside code fills it
 * through the full constructor or deserialization. ToString wraps the AttributesToString output in
 * object{...}.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;
using Newtonsoft.Json;
namespace Backend.UserApi.Model.Provide
{
    [DataContract]
    public class ProxyServer
    {
        public ProxyServer() { }
        public ProxyServer(string address4, string address6, string sni, string port, ProxyServerHeaders headers)
        {
            Ipv4 = address4;
            Ipv6 = address6;
            Sni = sni;
            Port = port;
            Headers = headers;
        }

        [DataMember(Name = "ip4")]
        [StringifyIncluded]
        public string Ipv4 { get; internal set; }

        [DataMember(Name = "ip6")]
        [StringifyIncluded]
        public string Ipv6 { get; internal set; }

        /// <summary>
        /// Kept as a string exactly as passed or deserialized; no number parsing happens here.
        /// </summary>
        [DataMember(Name = "port")]
        [StringifyIncluded]
        public string Port { get; internal set; }

        [DataMember(Name = "sni")]
        [StringifyIncluded]
        public string Sni { get; internal set; }

        [DataMember(Name = "headers")]
        [StringifyIncluded]
        public ProxyServerHeaders Headers { get; internal set; }

        public override string ToString()
        {
            var attributes = this.AttributesToString();
            return "object{" + attributes + "}";
        }
    }
}
