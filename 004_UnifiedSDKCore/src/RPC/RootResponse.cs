/*
 * Envelope for the service's answer. Error holds a MethodResponse, and the other members hold one
 * answer per area, mirroring RootRequest. Null members are left out of the JSON. Unlike
 * RootRequest, no element order is declared, and Extensions.ToXML and ToJSON serialize it the same
 * way.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnifiedSDK.Core.RPC.Bypass;
using UnifiedSDK.Core.RPC.Firewall;
using UnifiedSDK.Core.RPC.RouteViaVpn;
using UnifiedSDK.Core.RPC.SdkSettings;
using UnifiedSDK.Core.RPC.Throttling;
using UnifiedSDK.Core.RPC.Vpn;

namespace UnifiedSDK.Core.RPC
{
    [Serializable()]
    [XmlRoot("Response", Namespace = "http://vendor.example/RPSchema.xsd")]
    public sealed class RootResponse : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse Error { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public VpnResponse Vpn { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public FirewallResponse Firewall { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ThrottlingResponse Throttling { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BypassDomainsResponse BypassDomains { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BypassProcessesResponse BypassProcesses { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RouteViaVpnDomainsResponse RouteViaVpnDomains { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RouteViaVpnProcessesResponse RouteViaVpnProcesses { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public SdkSettingsResponse SdkSettings { get; set; }

        /// <summary>
        /// Public here, so callers can use it without casting to IItem. Matching is exact and
        /// case-sensitive: Assign("error", x) throws ArgumentException, and a value of the wrong
        /// type for a known name is stored as null.
        /// </summary>
        public void Assign(string name, object value)
        {
            switch (name)
            {
                case "Error": this.Error = value as MethodResponse; break;
                case "Vpn": this.Vpn = value as VpnResponse; break;
                case "Firewall": this.Firewall = value as FirewallResponse; break;
                case "Throttling": this.Throttling = value as ThrottlingResponse; break;
                case "BypassDomains": this.BypassDomains = value as BypassDomainsResponse; break;
                case "BypassProcesses": this.BypassProcesses = value as BypassProcessesResponse; break;
                case "RouteViaVpnDomains": this.RouteViaVpnDomains = value as RouteViaVpnDomainsResponse; break;
                case "RouteViaVpnProcesses": this.RouteViaVpnProcesses = value as RouteViaVpnProcessesResponse; break;
                case "SdkSettings": this.SdkSettings = value as SdkSettingsResponse; break;
                default: throw new ArgumentException("Unknown property name " + name, nameof(name));
            }
        }
    }
}
