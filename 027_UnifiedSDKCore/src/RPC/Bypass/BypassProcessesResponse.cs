/*
 * Response envelope for the process bypass RPC, holding one MethodResponse result per request
 * method; members left null are omitted when serialized to JSON.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.Bypass
{
    [Serializable]
    public sealed class BypassProcessesResponse : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse Enable { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse Disable { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse UpdateBypassProcesses { get; set; }

        /// <summary>
        /// Fills the member whose property name equals name; any other name throws
        /// ArgumentException.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "Enable":
                    // The as cast leaves the member null, without error, when value is not a
                    // MethodResponse.
                    Enable = value as MethodResponse;
                    break;

                case "Disable":
                    Disable = value as MethodResponse;
                    break;

                case "UpdateBypassProcesses":
                    UpdateBypassProcesses = value as MethodResponse;
                    break;

                default:
                    throw new ArgumentException("Invalid property name " + name, nameof(name));
            }
        }
    }
}
