/*
 * Request body that names one process to remove, under a RemoveProcess root element.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  [XmlRoot("RemoveProcess")]
  public class RemoveProcessRequest
  {
    public string Process { get; set; }
  }
}
