/*
 * Extends the base provide parameters with three optional geo-IP debug values (country, region and
 * state), each tagged through ParamName with its parameter key.
 */
using Backend.UserApi.Attributes;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Parameters;

namespace UnifiedSDK.Tunnel.Model.Common;

internal sealed class DebugProvideParameters : ProvideParams
{
    /// <summary>
    /// The first six arguments go to the base constructor unchanged; the three debug values are
    /// stored as given and stay null when not supplied.
    /// </summary>
    public DebugProvideParameters(VpnNode? vpnNode, string? accessToken, bool withCertificate, ProtocolType type,
        string? sdkVersion, string? appVersion, string? debugGeoIpCountry, string? debugGeoIpRegion, string? debugGeoIpState)
        : base(vpnNode, accessToken, withCertificate, type, sdkVersion, appVersion)
    {
        DebugGeoIpCountry = debugGeoIpCountry;

        DebugGeoIpRegion  = debugGeoIpRegion;
           
        DebugGeoIpState   = debugGeoIpState;
    }

    [ParamName("debug_geoip_country")] public string? DebugGeoIpCountry { get; set; }

    [ParamName("debug_geoip_region")] public string? DebugGeoIpRegion { get; set; }

    [ParamName("debug_geoip_state")] public string? DebugGeoIpState { get; set; }
}
