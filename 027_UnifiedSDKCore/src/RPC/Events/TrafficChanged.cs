using System;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents a <c>RPC.Event.TrafficChanged</c> event.
/// </summary>
[Serializable]
public class TrafficChanged : EventMessage
{
    /// <summary>
    /// Creates a new instance of <see cref="TrafficChanged"/>.
    /// </summary>
    public TrafficChanged()
    {

    }

    /// <summary>
    /// Bytes received so far.
    /// </summary>
    public long Rx { get; set; }

    /// <summary>
    /// Bytes Transmitted so far.
    /// </summary>
    public long Tx { get; set; }
}
