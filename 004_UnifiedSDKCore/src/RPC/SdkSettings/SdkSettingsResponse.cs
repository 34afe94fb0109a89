/*
 * Collects the results of the SDK settings operations, with one property for each operation name
 * used in SdkSettingsRequest. IItem.Assign fills the properties, and any left null are omitted
 * from the JSON. GetCurrentLogLevel and IsReconnectionEnabled carry typed results; the other three
 * are plain MethodResponse values.
 */
using Newtonsoft.Json;
using System;

namespace UnifiedSDK.Core.RPC.SdkSettings
{
  [Serializable]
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

    void IItem.Assign(string name, object value)
    {
      // Each case compares the name with nameof of its property, so renaming a property also
      // changes the name this method accepts. A value of the wrong type is stored as null rather
      // than rejected.
      switch (name)
      {
        case nameof(GetCurrentLogLevel):
          GetCurrentLogLevel = value as GetCurrentLogLevelResponse;
          break;
        case nameof(ConfigureLogLevel):
          ConfigureLogLevel = value as MethodResponse;
          break;
        case nameof(SetAnalyticsEnabled):
          SetAnalyticsEnabled = value as MethodResponse;
          break;
        case nameof(SetReconnectionEnabled):
          SetReconnectionEnabled = value as MethodResponse;
          break;
        case nameof(IsReconnectionEnabled):
          IsReconnectionEnabled = value as IsReconnectionEnabledResponse;
          break;
        // Any name without a case, including null, throws ArgumentException naming the parameter.
        default:
          throw new ArgumentException("Unknown property name " + name, nameof(name));
      }
    }
  }
}
