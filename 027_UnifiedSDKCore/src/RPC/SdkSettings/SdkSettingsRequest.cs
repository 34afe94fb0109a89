/*
 * Describes the SDK settings calls: reading and setting the log level, turning analytics on or
 * off, and setting or querying reconnection. The request holds one optional member per call, and
 * because nulls are ignored in JSON, only the members a caller sets are written. Responses come
 * back through IItem.Assign, matched by field name. The two setter bodies each carry a single flag
 * under their own XML root.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.SdkSettings
{
    [System.Serializable]
    public class SdkSettingsRequest
    {
        /// <summary>
        /// This call takes no arguments, so a non-null EmptyRequest only marks which method is
        /// wanted by making its key appear in the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public EmptyRequest GetCurrentLogLevel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ConfigureLogLevelRequest ConfigureLogLevel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public SetAnalyticsEnabledRequest SetAnalyticsEnabled { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public SetReconnectionEnabledRequest SetReconnectionEnabled { get; set; }

        /// <summary>
        /// Works the same way as GetCurrentLogLevel: setting any EmptyRequest here selects the
        /// reconnection query.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public EmptyRequest IsReconnectionEnabled { get; set; }
    }

    [System.Serializable]
    public sealed class SdkSettingsResponse : IItem
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public GetCurrentLogLevelResponse GetCurrentLogLevel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse ConfigureLogLevel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse SetAnalyticsEnabled { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse SetReconnectionEnabled { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IsReconnectionEnabledResponse IsReconnectionEnabled { get; set; }

        /// <summary>
        /// Routes a named field to its property. A value of the wrong type becomes null through the
        /// as cast, and an unrecognised or differently cased name throws ArgumentException.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            switch (name)
            {
                case "GetCurrentLogLevel": GetCurrentLogLevel = value as GetCurrentLogLevelResponse; break;
                case "ConfigureLogLevel": ConfigureLogLevel = value as MethodResponse; break;
                case "SetAnalyticsEnabled": SetAnalyticsEnabled = value as MethodResponse; break;
                case "SetReconnectionEnabled": SetReconnectionEnabled = value as MethodResponse; break;
                case "IsReconnectionEnabled": IsReconnectionEnabled = value as IsReconnectionEnabledResponse; break;
                default: throw new System.ArgumentException("No such field: " + name, "name");
            }
        }
    }

    [System.Serializable]
    [XmlRoot("SetAnalyticsEnabled")]
    public class SetAnalyticsEnabledRequest
    {
        /// <summary>
        /// An unset flag holds the bool default of false, so a freshly constructed request carries
        /// false rather than leaving the value out.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public bool IsAnalyticsEnabled { get; set; }
    }

    [System.Serializable]
    [XmlRoot("SetReconnectionEnabled")]
    public class SetReconnectionEnabledRequest
    {
        [XmlElement(IsNullable = false)]
        public bool IsReconnectionEnabled { get; set; }
    }
}
