using System.Collections.Generic;
using System.Runtime.Serialization;
using Foundation.Rpc;

namespace Vpn.Common.Rpc.Queries
{
    /// <summary>
    /// Written for the caller in 014 (no file held it): the names of the VPN protocols the service
    /// offers ("auto" among them).
    /// </summary>
    [DataContract]
    public sealed class VpnProtocolOptionsResponse : Response
    {
        [DataMember]
        public IEnumerable<string> Protocols { get; set; } = new List<string>();
    }
}
