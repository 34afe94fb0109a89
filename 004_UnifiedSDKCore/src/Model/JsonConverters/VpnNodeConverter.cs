/*
 * Picks the concrete VpnNode subclass when reading JSON, depending on whether the object carries a
 * Location key.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Core.Model.JsonConverters
{
    sealed class VpnNodeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Exact type equality keeps this converter off the subclasses, so the nested subclass
            // reads and the Serialize call below do not re-enter it.
            return objectType == typeof(VpnNode);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            // The key check is case-sensitive, and any object without "Location" becomes an
            // OptimalLocationNode.
            if (jObject.ContainsKey("Location"))
            {
                return JsonHelper.DeserializeObject<VpnCustomLocation>(jObject);
            }
            return JsonHelper.DeserializeObject<OptimalLocationNode>(jObject);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
