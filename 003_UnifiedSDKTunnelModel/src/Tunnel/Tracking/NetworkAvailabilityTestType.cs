/*
 * Kinds of network availability test; each EnumMember value is the string a member serializes to
 * under serializers that honor that attribute.
 */
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Tracking
{
    public enum NetworkAvailabilityTestType
    {
        [EnumMember(Value = "captive portal")]
        CaptivePortalType,
        [EnumMember(Value = "http certificate")]
        HttpCertificate,
        [EnumMember(Value = "network interface")]
        NetworkInterface,
    }
}
