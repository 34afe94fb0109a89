using UnifiedSDK.Core.Model.Attributes;
using UnifiedSDK.Core.Model.JsonConverters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using Newtonsoft.Json.Serialization;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Class used to help in dealing with Json related operations.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Runs once before first use; every helper below depends on the settings built here.
        /// </summary>
        static JsonHelper()
        {
            // Null members are left out of output, and JSON nulls do not overwrite members on
            // read.
            JsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            // Enums travel as names; a numeric enum value in input fails deserialization.
            JsonSerializerSettings.Converters.Add(new StringEnumConverter { AllowIntegerValues = false });
            // Lets a property typed VpnNode be read as one of its concrete subclasses.
            JsonSerializerSettings.Converters.Add(new VpnNodeConverter());
            // IPAddress members are written and read as their text form.
            JsonSerializerSettings.Converters.Add(new IPAddressConverter());

            JsonSerializer = JsonSerializer.Create(JsonSerializerSettings);

            // Shares the same Converters collection instance, so a converter added to either
            // settings object applies to both; the resolver additionally drops StringifyExcluded
            // members.
            JsonLoggingSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Converters = JsonSerializerSettings.Converters,
                ContractResolver = new StringifyContractResolver()
            };
        }

        /// <summary>
        /// Serializer settings.
        /// </summary>
        public static JsonSerializerSettings JsonSerializerSettings { get; }
        public static JsonSerializerSettings JsonLoggingSerializerSettings { get; }

        /// <summary>
        /// A serializer instance.
        /// </summary>
        public static JsonSerializer JsonSerializer { get; }

        /// <summary>
        /// Method used to deserialize an object.
        /// </summary>
        /// <param name="value">The serialized data.</param>
        /// <param name="type">The object type.</param>
        /// <returns></returns>
        public static object DeserializeObject(string value, Type type)
        {
            return JsonConvert.DeserializeObject(value, type, JsonSerializerSettings);
        }

        /// <summary>
        /// Method used to deserialize an object.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="value">The serialized data.</param>
        /// <returns></returns>
        public static T DeserializeObject<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, JsonSerializerSettings);
        }

        /// <summary>
        /// Method used to deserialize an object.
        /// </summary>
        /// <param name="value">The serialized data.</param>
        /// <param name="type">The object type.</param>
        /// <returns></returns>
        public static object DeserializeObject(JToken value, Type type)
        {
            // The JToken overloads use the shared serializer, which VpnNodeConverter also calls
            // back into.
            return value.ToObject(type, JsonSerializer);
        }

        /// <summary>
        /// Method used to deserialize an object.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="value">The serialized data.</param>
        /// <returns></returns>
        public static object DeserializeObject<T>(JToken value)
        {
            // Returns object, not T; callers cast the result.
            return value.ToObject<T>(JsonSerializer);
        }

        /// <summary>
        /// Method used to serialize an object.
        /// </summary>
        /// <param name="data">The object to serialize.</param>
        /// <returns>The serialized object.</returns>
        public static string SerializeObject(object data)
        {
            return JsonConvert.SerializeObject(data, JsonSerializerSettings);
        }

        /// <summary>
        /// Method used to serialize an object.
        /// </summary>
        /// <param name="data">The object to serialize.</param>
        /// <returns>The serialized object.</returns>
        public static string SerializeObjectIndented(object data)
        {
            return JsonConvert.SerializeObject(data, Formatting.Indented, JsonSerializerSettings);
        }

        /// <summary>
        /// Output omits StringifyExcluded members such as Subscriber.GivenName and Social, so it
        /// cannot round-trip those.
        /// </summary>
        public static string SerializeObjectForLogging(object data)
        {
            return JsonConvert.SerializeObject(data, Formatting.Indented, JsonLoggingSerializerSettings);
        }
    }
}
