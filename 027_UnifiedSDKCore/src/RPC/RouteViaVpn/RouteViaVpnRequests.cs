/*
 * Wraps the VPN routing update calls, one for domains and one for processes, in request and
 * response envelopes. Each envelope holds a single optional member named after its call. Because
 * nulls are ignored in JSON, a member left unset is dropped from the output. Responses are filled
 * field by field through IItem.Assign, and the inner request bodies name their own XML roots and
 * start with empty lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.RouteViaVpn
{
    [System.Serializable]
    public sealed class RouteViaVpnDomainsRequest : IItem
    {
        /// <summary>
        /// A null value here leaves the key out of the JSON, so an envelope with nothing set
        /// serializes with no method member at all.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public UpdateRouteViaVpnDomainsRequest UpdateRouteViaVpnDomains { get; set; }

        /// <summary>
        /// Sets the property that matches name. The as cast stores null rather than throwing when
        /// value has another type, so a mismatched value clears the field.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "UpdateRouteViaVpnDomains": UpdateRouteViaVpnDomains = value as UpdateRouteViaVpnDomainsRequest; break;
                // String switches match ordinally and case-sensitively, so any other spelling,
                // even one differing only in case, lands here and throws.
                default: throw new System.ArgumentException("No such field: " + name, "name");
            }
        }
    }

    [System.Serializable]
    public sealed class RouteViaVpnDomainsResponse : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse UpdateRouteViaVpnDomains { get; set; }

        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "UpdateRouteViaVpnDomains": UpdateRouteViaVpnDomains = value as MethodResponse; break;
                default: throw new System.ArgumentException("No such field: " + name, "name");
            }
        }
    }

    [System.Serializable]
    public sealed class RouteViaVpnProcessesRequest : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public UpdateRouteViaVpnProcessesRequest UpdateRouteViaVpnProcesses { get; set; }

        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                // As in the other envelopes, a value that is not an
                // UpdateRouteViaVpnProcessesRequest leaves this property null.
                case "UpdateRouteViaVpnProcesses": UpdateRouteViaVpnProcesses = value as UpdateRouteViaVpnProcessesRequest; break;
                default: throw new System.ArgumentException("No such field: " + name, "name");
            }
        }
    }

    [System.Serializable]
    public sealed class RouteViaVpnProcessesResponse : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse UpdateRouteViaVpnProcesses { get; set; }

        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "UpdateRouteViaVpnProcesses": UpdateRouteViaVpnProcesses = value as MethodResponse; break;
                default: throw new System.ArgumentException("No such field: " + name, "name");
            }
        }
    }

    [System.Serializable]
    [XmlRoot("UpdateRouteViaVpnDomains")]
    public class UpdateRouteViaVpnDomainsRequest
    {
        /// <summary>
        /// Domain strings to route through the VPN. This class does no checking for duplicates,
        /// nulls or empty entries.
        /// </summary>
        public List<string> Domains { get; set; }

        public UpdateRouteViaVpnDomainsRequest()
        {
            // Starting with an empty list lets callers Add without a null check, and an unfilled
            // request serializes [] rather than null.
            Domains = new List<string>();
        }
    }

    [System.Serializable]
    [XmlRoot("UpdateRouteViaVpnProcesses")]
    public class UpdateRouteViaVpnProcessesRequest
    {
        public List<string> Processes { get; set; }

        public UpdateRouteViaVpnProcessesRequest()
        {
            // As with domains, a freshly built request always has a non-null, empty Processes
            // list.
            Processes = new List<string>();
        }
    }
}
