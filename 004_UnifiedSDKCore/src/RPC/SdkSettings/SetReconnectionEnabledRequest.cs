/*
 * Request body that turns reconnection on or off, written under a SetReconnectionEnabled root
 * element. The flag defaults to false.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.SdkSettings
{
  [Serializable]
  [XmlRoot("SetReconnectionEnabled")]
  public class SetReconnectionEnabledRequest
  {
    [XmlElement(IsNullable = false)]
    public bool IsReconnectionEnabled { get; set; }
  }
}
