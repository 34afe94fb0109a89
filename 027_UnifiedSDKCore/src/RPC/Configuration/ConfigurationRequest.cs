/*
 * Request envelope for the configuration RPC; a caller sets FetchConfigs or ResetConfigs, and a
 * null member is left out of the JSON.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.Configuration
{
    [Serializable]
    public class ConfigurationRequest
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public FetchConfigsRequest FetchConfigs { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public EmptyRequest ResetConfigs { get; set; }
    }
}
