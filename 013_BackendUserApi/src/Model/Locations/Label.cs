/*
 * Carries the geographic labels of a location (city, country and subdivision), which Location
 * nests under its labels key.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Backend.UserApi.Model.Locations
{
    [DataContract]
    public class Label
    {
        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "subdivision")]
        public string Subdivision { get; set; }
    }
}
