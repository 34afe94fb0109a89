/*
 * Holds a DNS server entry read from or written as the JSON keys name and label.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Backend.UserApi.Model.Locations
{
    [DataContract]
    public class DnsServer
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "label")]
        public string Label { get; set; }
    }
}
