/*
 * Batches throttling operations into one request for JSON and XML serialization. The Order values,
 * not the declaration order, fix the output sequence: RemoveProcess, RemoveAllProcesses,
 * ClearSpeedLimits, RemoveSpeedLimit, RemoveAllSpeedLimits, DefaultSpeedLimit, SetSpeedLimit,
 * AddProcesses, Enable, then Disable. List properties marked XmlElement are written as repeated
 * sibling elements with no wrapper.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  public class ThrottlingRequest
  {
    [XmlElement(Order = 0)]
    [JsonProperty(Order = 0, NullValueHandling = NullValueHandling.Ignore)]
    public List<RemoveProcessRequest> RemoveProcess { get; set; }

    [XmlElement("RemoveAllProcesses", Order = 1)]
    [JsonProperty(Order = 1, NullValueHandling = NullValueHandling.Ignore)]
    public EmptyRequest RemoveAllProcesses { get; set; }

    /// <summary>
    /// Starts as an empty list, so the JSON holds an empty RemoveSpeedLimit array unless the caller
    /// sets it to null. NullValueHandling.Ignore skips only null values.
    /// </summary>
    [XmlElement(Order = 3)]
    [JsonProperty(Order = 3, NullValueHandling = NullValueHandling.Ignore)]
    public List<RemoveSpeedLimitRequest> RemoveSpeedLimit { get; set; } = new List<RemoveSpeedLimitRequest>();

    /// <summary>
    /// Starts non-null, so a new ThrottlingRequest includes RemoveAllSpeedLimits in its output
    /// unless the caller sets it to null.
    /// </summary>
    [XmlElement(Order = 4)]
    [JsonProperty(Order = 4, NullValueHandling = NullValueHandling.Ignore)]
    public EmptyRequest RemoveAllSpeedLimits { get; set; } = new EmptyRequest();

    /// <summary>
    /// Declared after RemoveSpeedLimit but given Order 2, so it is written before RemoveSpeedLimit.
    /// </summary>
    [XmlElement(Order = 2)]
    [JsonProperty(Order = 2, NullValueHandling = NullValueHandling.Ignore)]
    public List<ClearSpeedLimitRequest> ClearSpeedLimits { get; set; }

    [XmlElement(Order = 5)]
    [JsonProperty(Order = 5, NullValueHandling = NullValueHandling.Ignore)]
    public DefaultSpeedLimitRequest DefaultSpeedLimit { get; set; }

    /// <summary>
    /// Also starts as an empty list, so it is written as an empty array by default.
    /// </summary>
    [XmlElement(Order = 6)]
    [JsonProperty(Order = 6, NullValueHandling = NullValueHandling.Ignore)]
    public List<SetSpeedLimitRequest> SetSpeedLimit { get; set; } = new List<SetSpeedLimitRequest>();

    [XmlElement(Order = 7)]
    [JsonProperty(Order = 7, NullValueHandling = NullValueHandling.Ignore)]
    public List<AddProcessesRequest> AddProcesses { get; set; }

    [XmlElement(Order = 8)]
    [JsonProperty(Order = 8, NullValueHandling = NullValueHandling.Ignore)]
    public EmptyRequest Enable { get; set; }

    [XmlElement(Order = 9)]
    [JsonProperty(Order = 9, NullValueHandling = NullValueHandling.Ignore)]
    public EmptyRequest Disable { get; set; }
  }
}
