/*
 * Request body that turns analytics on or off, written under a SetAnalyticsEnabled root element.
 * The flag defaults to false.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.SdkSettings
{
  [Serializable]
  [XmlRoot("SetAnalyticsEnabled")]
  public class SetAnalyticsEnabledRequest
  {
    [XmlElement(IsNullable = false)]
    public bool IsAnalyticsEnabled { get; set; }
  }
}
