/*
 * Data contract for the locations answer: locations, DNS servers, custom locations and profiles,
 * each under its own JSON key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Backend.UserApi.Model.Locations;
using Backend.UserApi.Model.Nodes;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class LocationsResponse : BaseBackendResponse
    {
        /// <summary>
        /// Each list starts empty when the object is built with new, so callers can enumerate it
        /// without a null check in that case.
        /// </summary>
        [DataMember(Name = "locations")]
        public List<Location> Locations { get; internal set; } = new();

        [DataMember(Name = "dns")]
        public List<DnsServer> DnsServers { get; internal set; } = new();

        [DataMember(Name = "custom_locations")]
        public List<VpnCustomLocation> VpnCustomLocations { get; internal set; } = new();

        [DataMember(Name = "profiles")]
        public List<CustomProfile> Profiles { get; internal set; } = new();
    }
}
