/*
 * Envelope for a request sent to the service. Each member is one area of commands, and only
 * non-null members are written. The Order values fix the element sequence in both XML and JSON
 * output, so changing them changes the wire format. Extensions.ToXML and ToJSON serialize this
 * type.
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
    [XmlRoot("Request", Namespace = "http://vendor.example/RPSchema.xsd")]
    public sealed class RootRequest : IItem
    {
        /// <summary>
        /// Order runs from 0 to 7 with no gaps and matches declaration order; a new member needs
        /// the next free number in both attributes to keep the XML and JSON sequences aligned.
        /// </summary>
        [XmlElement(Order = 0)]
        [JsonProperty(Order = 0, NullValueHandling = NullValueHandling.Ignore)]
        public VpnRequest Vpn { get; set; }

        [XmlElement(Order = 1)]
        [JsonProperty(Order = 1, NullValueHandling = NullValueHandling.Ignore)]
        public FirewallRequest Firewall { get; set; }

        [XmlElement(Order = 2)]
        [JsonProperty(Order = 2, NullValueHandling = NullValueHandling.Ignore)]
        public ThrottlingRequest Throttling { get; set; }

        [XmlElement(Order = 3)]
        [JsonProperty(Order = 3, NullValueHandling = NullValueHandling.Ignore)]
        public BypassDomainsRequest BypassDomains { get; set; }

        [XmlElement(Order = 4)]
        [JsonProperty(Order = 4, NullValueHandling = NullValueHandling.Ignore)]
        public BypassProcessesRequest BypassProcesses { get; set; }

        [XmlElement(Order = 5)]
        [JsonProperty(Order = 5, NullValueHandling = NullValueHandling.Ignore)]
        public RouteViaVpnDomainsRequest RouteViaVpnDomains { get; set; }

        [XmlElement(Order = 6)]
        [JsonProperty(Order = 6, NullValueHandling = NullValueHandling.Ignore)]
        public RouteViaVpnProcessesRequest RouteViaVpnProcesses { get; set; }

        [XmlElement(Order = 7)]
        [JsonProperty(Order = 7, NullValueHandling = NullValueHandling.Ignore)]
        public SdkSettingsRequest SdkSettings { get; set; }

        /// <summary>
        /// Explicit IItem implementation, so it is reachable only through an IItem reference. The
        /// name must match a property exactly; a value of another type is stored as null through
        /// the as cast, and any other name throws ArgumentException. For example, Assign("Vpn", a
        /// FirewallRequest) leaves Vpn null.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "Vpn": this.Vpn = value as VpnRequest; break;
                case "Firewall": this.Firewall = value as FirewallRequest; break;
                case "Throttling": this.Throttling = value as ThrottlingRequest; break;
                case "BypassDomains": this.BypassDomains = value as BypassDomainsRequest; break;
                case "BypassProcesses": this.BypassProcesses = value as BypassProcessesRequest; break;
                case "RouteViaVpnDomains": this.RouteViaVpnDomains = value as RouteViaVpnDomainsRequest; break;
                case "RouteViaVpnProcesses": this.RouteViaVpnProcesses = value as RouteViaVpnProcessesRequest; break;
                case "SdkSettings": this.SdkSettings = value as SdkSettingsRequest; break;
                default: throw new ArgumentException("Unknown property name " + name, nameof(name));
            }
        }
    }
}
