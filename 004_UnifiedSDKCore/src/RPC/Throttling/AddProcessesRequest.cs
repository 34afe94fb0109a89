/*
 * Attaches processes to the speed limit identified by LimitId. Under XmlSerializer, each entry
 * inside Processes is written as a Process element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  [XmlRoot("AddProcesses")]
  public class AddProcessesRequest
  {
    public int LimitId { get; set; }

    [XmlArrayItem("Process")]
    public List<string> Processes { get; set; } = new List<string>();
  }
}
