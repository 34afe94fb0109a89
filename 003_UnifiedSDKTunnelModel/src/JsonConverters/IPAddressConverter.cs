using System.Net;
using Newtonsoft.Json;

namespace UnifiedSDK.Tunnel.Model.JsonConverters
{
    internal sealed class IPAddressConverter : JsonConverter<IPAddress>
    {
        public override void WriteJson(JsonWriter writer, IPAddress value, JsonSerializer serializer)
        {
            // A null address is written as JSON null.
            writer.WriteValue(value?.ToString());
        }

        public override IPAddress ReadJson(JsonReader reader, System.Type objectType, IPAddress existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Expects a string or null token. Text that isn't a valid IPv4 or IPv6 address makes Parse
            // throw FormatException.
            return reader.TokenType == JsonToken.Null ? null : IPAddress.Parse((string)reader.Value);
        }
    }
}
