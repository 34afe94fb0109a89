// Written for the callers in 014 (no file held it): formats tracking data as JSON text.
using Newtonsoft.Json;

namespace Foundation.Common.Serialization
{
    public static class ObjectFormatter
    {
        public static string FormatToJson(object value) => JsonConvert.SerializeObject(value);
    }
}
