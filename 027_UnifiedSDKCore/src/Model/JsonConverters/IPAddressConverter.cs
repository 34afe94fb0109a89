using Newtonsoft.Json;
using System;
using System.Net;

namespace UnifiedSDK.Core.Model.JsonConverters
{
    internal sealed class IPAddressConverter : JsonConverter<IPAddress>
    {
        public override void WriteJson(JsonWriter writer, IPAddress value, JsonSerializer serializer)
        {
            // A null address is written as a JSON null.
            writer.WriteValue(value?.ToString());
        }

        public override IPAddress ReadJson(JsonReader reader, Type objectType, IPAddress existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null reads back as null, and text that is not an address throws
            // FormatException.
            return reader.TokenType == JsonToken.Null ? null : IPAddress.Parse((string)reader.Value);
        }
    }
}
