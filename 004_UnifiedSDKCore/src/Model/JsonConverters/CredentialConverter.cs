/*
 * Chooses the concrete Credentials subtype while reading JSON, by which key the object holds: "Ip"
 * selects OpenVpnCredentials, otherwise "ClientIp" selects ProvidedServers, otherwise it throws.
 * "Ip" is checked first, so an object with both keys becomes OpenVpnCredentials. CanConvert
 * accepts only the exact Credentials type, not its subclasses.
 */
namespace UnifiedSDK.Core.Model.JsonConverters
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    internal class CredentialConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Credentials);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            // JObject key lookup is case-sensitive, so "ip" does not match.
            if (jsonObject.ContainsKey("Ip"))
            {
                return jsonObject.DeserializeObject<OpenVpnCredentials>();
            }

            if (jsonObject.ContainsKey("ClientIp"))
            {
                return jsonObject.DeserializeObject<ProvidedServers>();
            }

            throw new JsonSerializationException("Unknown Credentials instance");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
