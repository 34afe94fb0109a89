/*
 * Holds header-named values for a ProxyServer under the wire keys Proxy-Authorization, X-Type and
 * X-Protocol. ToString prints them in the same object{...} form as ProxyServer.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;

namespace Backend.UserApi.Model.Provide
{
    [DataContract]
    public class ProxyServerHeaders
    {
        public ProxyServerHeaders()
        {
        }

        public ProxyServerHeaders(
            string proxyAuthorization,
            string type,
            string protocol)
        {
            ProxyAuthorization = proxyAuthorization;
            Type = type;
            Protocol = protocol;
        }

        /// <summary>
        /// The wire key comes from the DataMember name, not the property name. Renaming the
        /// property leaves the JSON unchanged, but editing Name changes it.
        /// </summary>
        [DataMember(Name = "Proxy-Authorization")]
        [StringifyIncluded]
        public string ProxyAuthorization { get; internal set; }

        [DataMember(Name = "X-Type")]
        [StringifyIncluded]
        public string Type { get; internal set; }

        [DataMember(Name = "X-Protocol")]
        [StringifyIncluded]
        public string Protocol { get; internal set; }

        public override string ToString()
        {
            var attributes = this.AttributesToString();
            return "object{" + attributes + "}";
        }
    }
}
