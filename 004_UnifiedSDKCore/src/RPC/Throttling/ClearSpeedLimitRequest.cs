/*
 * Request body that names, by SpeedLimitId, a speed limit to clear, under a ClearSpeedLimit root
 * element.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  [XmlRoot("ClearSpeedLimit")]
  public class ClearSpeedLimitRequest
  {
    public int SpeedLimitId { get; set; }
  }
}
