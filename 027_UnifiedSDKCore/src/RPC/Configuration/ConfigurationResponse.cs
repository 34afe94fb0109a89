/*
 * Response envelope for the configuration RPC, with one result slot per configuration method; the
 * fetch slot carries the fetched configs and the others a plain MethodResponse. Null slots are
 * omitted from the JSON.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.Configuration
{
    [Serializable]
    public sealed class ConfigurationResponse : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse InitializeConfigs { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public FetchConfigsResponse FetchConfigs { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse ResetConfigs { get; set; }

        /// <summary>
        /// Routes value to the member whose property name equals name; any unknown name throws
        /// ArgumentException.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "InitializeConfigs":
                    InitializeConfigs = value as MethodResponse;
                    break;

                case "FetchConfigs":
                    // This slot needs a FetchConfigsResponse; a plain MethodResponse fails the as
                    // cast and leaves the member null.
                    FetchConfigs = value as FetchConfigsResponse;
                    break;

                case "ResetConfigs":
                    ResetConfigs = value as MethodResponse;
                    break;

                default:
                    throw new ArgumentException("Invalid property name " + name, nameof(name));
            }
        }
    }
}
