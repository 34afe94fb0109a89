/*
 * Pairs a process name with the id of a speed limit. It has no XML root attribute of its own.
 */
using System;

namespace UnifiedSDK.Core.RPC.Throttling
{
  [Serializable]
  public class ProcessLimit
  {
    public int SpeedLimitId { get; set; }

    public string Process { get; set; }
  }
}
