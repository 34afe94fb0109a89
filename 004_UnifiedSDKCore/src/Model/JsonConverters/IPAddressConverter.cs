/*
 * Converts IPAddress values to and from JSON strings for JsonHelper's serializer settings.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace UnifiedSDK.Core.Model.JsonConverters
{
    sealed class IPAddressConverter : JsonConverter<IPAddress>
    {
        public override void WriteJson(JsonWriter writer, IPAddress value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }

        public override IPAddress ReadJson(JsonReader reader, Type objectType, IPAddress existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // JSON null reads back as null; any other value must be a string that IPAddress.Parse
            // accepts, otherwise it throws.
            if (reader.Value == null)
                return null;
            return IPAddress.Parse((string)reader.Value);
        }
    }
}
