/*
 * Describes one location with its name, description and status text, plus a nested Label object
 * giving city, country and subdivision.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Backend.UserApi.Model.Locations
{
    [DataContract]
    public class Location
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "labels")]
        public Label Labels { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }
    }
}
