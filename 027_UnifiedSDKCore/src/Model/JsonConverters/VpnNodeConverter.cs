/*
 * Lets Json.NET read the abstract VpnNode by picking a concrete type from the keys of the JSON
 * object, and writes nodes back through the serializer as they are.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.Model.JsonConverters
{
    internal sealed class VpnNodeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(VpnNode);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var obj = JObject.Load(reader);
            // Any Location key selects VpnCustomLocation, even one with a null value; every other
            // object becomes an OptimalLocationNode.
            if (obj.ContainsKey("Location"))
                return JsonHelper.DeserializeObject<VpnCustomLocation>(obj);

            return JsonHelper.DeserializeObject<OptimalLocationNode>(obj);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
