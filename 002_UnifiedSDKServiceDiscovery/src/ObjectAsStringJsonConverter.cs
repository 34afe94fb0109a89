/*
 * Lets Newtonsoft.Json read a string-typed property from any JSON value: JRaw.Create captures the
 * JSON text at the reader, so an object or array arrives as its JSON text. Writing throws
 * NotSupportedException.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal class ObjectAsStringJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(string);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => (string)JRaw.Create(reader).Value;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
