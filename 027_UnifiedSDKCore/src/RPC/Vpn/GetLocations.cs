/*
 * Request and reply of the locations call for one protocol. The reply lists locations, custom
 * locations, DNS servers and custom profiles.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Vpn
{
    [Serializable]
    [XmlRoot("GetLocations")]
    public class GetLocationsRequest
    {
        public string AccessToken { get; set; }

        public Protocol Protocol { get; set; }
    }

    /// <summary>
    /// The lists start empty, so the service only adds what the backend returned.
    /// </summary>
    [Serializable]
    public class GetLocationsResponse : BackendResponse
    {
        public GetLocationsResponse()
        {
        }

        /// <summary>
        /// Property initializers run in both constructors, so the four lists are empty rather than
        /// null until something replaces them.
        /// </summary>
        public GetLocationsResponse(MethodResponse response) : base(response)
        {
        }

        public List<DnsServer> DnsServers { get; set; } = new List<DnsServer>();

        public List<Location> Locations { get; set; } = new List<Location>();

        public List<VpnCustomLocation> VpnCustomLocations { get; set; } = new List<VpnCustomLocation>();

        public List<CustomProfile> Profiles { get; set; } = new List<CustomProfile>();
    }
}
