/*
 * Marks members tagged StringifyExcluded as ignored, so JsonHelper.SerializeObjectForLogging
 * leaves them out of its indented output.
 */
using UnifiedSDK.Core.Model.Attributes;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnifiedSDK.Core.Model.JsonConverters
{
    class StringifyContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            // The match is by attribute type name only, so an attribute with that name from any
            // namespace also excludes the member.
            if (member.GetCustomAttributes().Any(a => a.GetType().Name == nameof(StringifyExcludedAttribute)))
                prop.Ignored = true;

            return prop;
        }
    }
}
