/*
 * Groups the SDK settings operations into one JSON object. Every property is left out when null,
 * so only the operations a caller sets are sent. Unlike SdkSettingsResponse, this class does not
 * implement IItem.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.SdkSettings
{
  [Serializable]
  public class SdkSettingsRequest
  {
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public EmptyRequest GetCurrentLogLevel { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ConfigureLogLevelRequest ConfigureLogLevel { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public SetAnalyticsEnabledRequest SetAnalyticsEnabled { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public SetReconnectionEnabledRequest SetReconnectionEnabled { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public EmptyRequest IsReconnectionEnabled { get; set; }
  }
}
