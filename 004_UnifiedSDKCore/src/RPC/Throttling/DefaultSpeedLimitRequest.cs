/*
 * Request body that gives default download and upload speeds as decimals, written under a
 * DefaultSpeedLimit root element.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  [XmlRoot("DefaultSpeedLimit")]
  public class DefaultSpeedLimitRequest
  {
    public decimal DownloadSpeed { get; set; }

    public decimal UploadSpeed { get; set; }
  }
}
