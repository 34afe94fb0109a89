/*
 * Chooses which VpnNode subclass to build from a JSON object by probing for marker keys, and
 * writes nodes back out through the serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Core.Converters
{
    internal class VpnNodeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(VpnNode));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            // Checks run in order: Countries wins over Hosts, which wins over CustomLocation, so
            // an object holding both Hosts and CustomLocation becomes VpnPrivateGroup.
            if (jObject.ContainsKey("Countries"))
            {
                return JsonHelper.DeserializeObject<VpnServerCountry>(jObject);
            }
            else if (jObject.ContainsKey("Hosts"))
            {
                return JsonHelper.DeserializeObject<VpnPrivateGroup>(jObject);
            }
            else if (jObject.ContainsKey("CustomLocation"))
            {
                return JsonHelper.DeserializeObject<VpnCustomLocation>(jObject);
            }


            // Any object without those keys, an empty one included, falls back to
            // OptimalLocationNode rather than failing.
            return JsonHelper.DeserializeObject<OptimalLocationNode>(jObject);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
