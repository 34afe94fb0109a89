/*
 * Collects the results of a throttling batch. Each operation that can repeat gets a list of
 * MethodResponse, and the rest get a single MethodResponse. IItem.Assign fills the object by
 * property name, and it can be called again for a list operation, either to append one result or
 * to replace the whole list. Null properties are left out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  public sealed class ThrottlingResponse : IItem
  {
    /// <summary>
    /// List properties start empty so that Assign can append to them. An empty list is still
    /// serialized, because only null is ignored.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public List<MethodResponse> RemoveProcesses { get; set; } = new List<MethodResponse>();

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse RemoveAllProcesses { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public List<MethodResponse> ClearSpeedLimit { get; set; } = new List<MethodResponse>();

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public List<MethodResponse> RemoveSpeedLimit { get; set; } = new List<MethodResponse>();

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse RemoveAllSpeedLimits { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse DefaultSpeedLimit { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public List<MethodResponse> SetSpeedLimit { get; set; } = new List<MethodResponse>();

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public List<MethodResponse> AddProcesses { get; set; } = new List<MethodResponse>();

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse Enable { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MethodResponse Disable { get; set; }

    void IItem.Assign(string name, object value)
    {
      // Names are this class's own property names, and some differ from the request names:
      // RemoveProcesses and ClearSpeedLimit here, against RemoveProcess and ClearSpeedLimits in
      // ThrottlingRequest.
      switch (name)
      {
        case nameof(RemoveProcesses):
          // A single MethodResponse is appended, so two calls with one result each leave a
          // two-element list. Any other value is treated as a sequence that replaces the list.
          if (value is MethodResponse)
          {
            RemoveProcesses.Add(value as MethodResponse);
          }
          else
          {
            // ToList copies the sequence into a new list and drops the earlier entries. A null
            // value, or one that is not an IEnumerable<MethodResponse>, makes ToList throw
            // ArgumentNullException.
            RemoveProcesses = (value as IEnumerable<MethodResponse>).ToList();
          }
          break;
        case nameof(RemoveAllProcesses):
          RemoveAllProcesses = value as MethodResponse;
          break;
        // ClearSpeedLimit follows the same append-or-replace rule as RemoveProcesses, and so do
        // the later list cases.
        case nameof(ClearSpeedLimit):
          if (value is MethodResponse)
          {
            ClearSpeedLimit.Add(value as MethodResponse);
          }
          else
          {
            ClearSpeedLimit = (value as IEnumerable<MethodResponse>).ToList();
          }
          break;
        case nameof(RemoveSpeedLimit):
          if (value is MethodResponse)
          {
            RemoveSpeedLimit.Add(value as MethodResponse);
          }
          else
          {
            RemoveSpeedLimit = (value as IEnumerable<MethodResponse>).ToList();
          }
          break;
        // Single-result operations simply overwrite the stored value, keeping null for a value of
        // another type.
        case nameof(RemoveAllSpeedLimits):
          RemoveAllSpeedLimits = value as MethodResponse;
          break;
        case nameof(DefaultSpeedLimit):
          DefaultSpeedLimit = value as MethodResponse;
          break;
        case nameof(SetSpeedLimit):
          if (value is MethodResponse)
          {
            SetSpeedLimit.Add(value as MethodResponse);
          }
          else
          {
            SetSpeedLimit = (value as IEnumerable<MethodResponse>).ToList();
          }
          break;
        case nameof(AddProcesses):
          if (value is MethodResponse)
          {
            AddProcesses.Add(value as MethodResponse);
          }
          else
          {
            AddProcesses = (value as IEnumerable<MethodResponse>).ToList();
          }
          break;
        case nameof(Enable):
          Enable = value as MethodResponse;
          break;
        case nameof(Disable):
          Disable = value as MethodResponse;
          break;
        // Unknown names, including the singular request names such as RemoveProcess, throw
        // ArgumentException.
        default:
          throw new ArgumentException("Unknown property name " + name, nameof(name));
      }
    }
  }
}
