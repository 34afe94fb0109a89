/*
 * Request body that sets download and upload speeds for the speed limit with SpeedLimitId, under a
 * SetSpeedLimit root element.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  [XmlRoot("SetSpeedLimit")]
  public class SetSpeedLimitRequest
  {
    public int SpeedLimitId { get; set; }

    public decimal DownloadSpeed { get; set; }

    public decimal UploadSpeed { get; set; }
  }
}
