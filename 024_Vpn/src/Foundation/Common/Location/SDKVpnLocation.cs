using System.Runtime.Serialization;

namespace Foundation.Common.Location
{
    /// <summary>
    /// A virtual location as the SDK reports it, as carried by the location responses.
    /// </summary>
    [DataContract]
    public class SDKVpnLocation
    {
    }
}
