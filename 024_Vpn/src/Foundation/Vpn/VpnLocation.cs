using System.Runtime.Serialization;

namespace Foundation.Vpn
{
    /// <summary>
    /// A virtual location of the VPN, as carried by the location callbacks.
    /// </summary>
    [DataContract]
    public class VpnLocation
    {
    }
}
