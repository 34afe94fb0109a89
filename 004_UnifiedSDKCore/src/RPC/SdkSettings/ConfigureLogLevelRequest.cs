/*
 * Request body that sets the SDK log level, written under a ConfigureLogLevel root element that
 * holds one LogLevel value.
 */
using System;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.SdkSettings
{
  [Serializable]
  [XmlRoot("ConfigureLogLevel")]
  public class ConfigureLogLevelRequest
  {
    [XmlElement(IsNullable = false)]
    public LogLevel LogLevel { get; set; }
  }
}
