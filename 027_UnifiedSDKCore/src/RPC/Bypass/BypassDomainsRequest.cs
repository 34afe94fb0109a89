/*
 * Request envelope for the domain bypass RPC: a caller sets one of Enable, Disable or
 * UpdateBypassDomains, and null members are ignored, so only the ones set are written to JSON.
 */
using Newtonsoft.Json;
using System;

using UnifiedSDK.Core.RPC.Firewall;

namespace UnifiedSDK.Core.RPC.Bypass
{
    [Serializable]
    public sealed class BypassDomainsRequest : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public EmptyRequest Enable { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public EmptyRequest Disable { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public UpdateBypassDomainsRequest UpdateBypassDomains { get; set; }

        /// <summary>
        /// Sets a member by name; only "UpdateBypassDomains" is matched, so any other name,
        /// "Enable" and "Disable" included, throws ArgumentException.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "UpdateBypassDomains":
                    // The as cast leaves the member null, without error, when value is some other
                    // type.
                    UpdateBypassDomains = value as UpdateBypassDomainsRequest;
                    break;

                default:
                    throw new ArgumentException("Invalid property name " + name, nameof(name));
            }
        }
    }
}
