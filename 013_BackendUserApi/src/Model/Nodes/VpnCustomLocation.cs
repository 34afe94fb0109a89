/*
 * Describes a chosen VPN location plus a proxy location and a proxy_optimal flag; the location
 * itself is the server representation.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Nodes
{
    [DataContract]
    public class VpnCustomLocation : VpnNode
    {
        public VpnCustomLocation() : base()
        {
        }

        public VpnCustomLocation( string location, string proxyLocation, bool proxyOptimal)
        {
            Location = location;
            ProxyLocation = proxyLocation;
            ProxyOptimal = proxyOptimal;
        }

        /// <summary>
        /// The internal setter means code outside this assembly sets it only through the
        /// constructor or deserialization.
        /// </summary>
        [DataMember(Name = "location")]
        public string Location { get; internal set; }

        [DataMember(Name = "proxy_location")]
        public string ProxyLocation { get; set; }

        [DataMember(Name = "proxy_optimal")]
        public bool ProxyOptimal { get; set; }
        public override string ServerRepresentation => Location;
    }
}
