using System.Runtime.Serialization;
using Foundation.Rpc;

namespace Vpn.Common.Rpc.Queries
{
    /// <summary>
    /// Written for the caller in 014 (no file held it). No members; the type alone identifies the
    /// request for the VPN protocols the service offers.
    /// </summary>
    [DataContract]
    public sealed class VpnProtocolOptionsQuery : Query
    {
    }
}
