/*
 * Picks which Credentials subclass to build from a JSON object by the keys it holds, since the
 * declared base type alone cannot say which one is meant.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Core.Converters
{
    internal class CredentialsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Credentials));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole object is loaded first so the key checks can look at it before anything is
            // bound.
            JObject jObject = JObject.Load(reader);
            // Checks run in order, so an object with both OpenVpnPassword and
            // WireGuardClientPrivateKey becomes OpenVpnCredentials.
            if (jObject.ContainsKey("OpenVpnPassword"))
            {
                return JsonHelper.DeserializeObject<OpenVpnCredentials>(jObject);
            }
            else if (jObject.ContainsKey("WireGuardClientPrivateKey"))
            {
                return JsonHelper.DeserializeObject<ProvidedServers>(jObject);
            }
            else
            {
                // An object with neither key fails here instead of producing a bare Credentials.
                throw new JsonSerializationException("Could not determine object type from JSON");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
