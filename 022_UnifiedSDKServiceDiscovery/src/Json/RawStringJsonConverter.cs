/*
 * Json.NET converter that reads string targets from the raw JSON text of the current token, so a
 * nested object or array arrives as its unparsed JSON string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace UnifiedSDK.ServiceDiscovery.Json {

	internal class RawStringJsonConverter:Newtonsoft.Json.JsonConverter
	{
		
		public override bool CanConvert(Type objectType) {
			return objectType == typeof (String);
		}
		
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			return (string)JRaw.Create (reader).Value;
		}
		
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			// Reading only: serializing through this converter throws.
			throw new NotSupportedException ();
		}
		
		public RawStringJsonConverter()
		{
		}
	}
}
