/*
 * Builds one shared Json.NET configuration in the static constructor and sends every serialize and
 * deserialize helper through it. Null properties are left out of the output, enums are written and
 * read as names, and custom converters handle VpnNode and IPAddress values. String input and
 * output go through JsonConvert with the settings, while JToken input goes through the serializer
 * built from those same settings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Core.Model.JsonConverters;

namespace UnifiedSDK.Core.Model
{
    public static class JsonHelper
    {
        private static readonly JsonSerializerSettings _jsonSerializerSettings;
        private static readonly JsonSerializer _jsonSerializer;

        static JsonHelper()
        {
            _jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // The converters are added before JsonSerializer.Create runs, so the settings and the
            // serializer both carry them. With AllowIntegerValues false, numeric enum values are
            // rejected on reading instead of being accepted.
            JsonSerializerSettings.Converters.Add(new StringEnumConverter { AllowIntegerValues = false });
            JsonSerializerSettings.Converters.Add(new VpnNodeConverter());
            JsonSerializerSettings.Converters.Add(new IPAddressConverter());

            _jsonSerializer = JsonSerializer.Create(JsonSerializerSettings);
        }

        public static JsonSerializerSettings JsonSerializerSettings => _jsonSerializerSettings;

        public static JsonSerializer JsonSerializer => _jsonSerializer;

        public static object DeserializeObject(string value, Type type)
        {
            return JsonConvert.DeserializeObject(value, type, JsonSerializerSettings);
        }

        public static T DeserializeObject<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, JsonSerializerSettings);
        }

        public static object DeserializeObject(JToken value, Type type)
        {
            return value.ToObject(type, JsonSerializer);
        }

        /// <summary>
        /// Returns object rather than T, so callers must cast the result themselves.
        /// </summary>
        public static object DeserializeObject<T>(JToken value)
        {
            return value.ToObject<T>(JsonSerializer);
        }

        public static string SerializeObject(object data)
        {
            return JsonConvert.SerializeObject(data, JsonSerializerSettings);
        }

        public static string SerializeObjectIndented(object data)
        {
            return JsonConvert.SerializeObject(data, Formatting.Indented, JsonSerializerSettings);
        }
    }
}
