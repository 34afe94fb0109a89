/*
 * Describes a named custom profile whose description sits in a nested labels object, matching JSON
 * shaped as name plus labels.description.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Backend.UserApi.Model.Locations
{
    [DataContract]
    public class CustomProfile
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

       [DataMember(Name = "labels")]
        public CustomProfileLable Labels { get; set; }
    }

    [DataContract]
    public class CustomProfileLable
    {
        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
