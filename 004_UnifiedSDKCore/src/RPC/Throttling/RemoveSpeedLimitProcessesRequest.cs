/*
 * Request body that holds a SpeedLimitId under a RemoveSpeedLimitProcesses root. It is marked
 * Obsolete in favour of ClearSpeedLimitRequest, which carries the same field.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  [Obsolete("Use ClearSpeedLimit instead. This method will be removed in on of the future releases.")]
  [XmlRoot("RemoveSpeedLimitProcesses")]
  public class RemoveSpeedLimitProcessesRequest
  {
    public int SpeedLimitId { get; set; }
  }
}
