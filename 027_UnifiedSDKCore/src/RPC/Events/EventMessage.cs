using System;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// THe base message for incoming RPC events.
/// </summary>
[Serializable]
public abstract class EventMessage
{
    /// <summary>
    /// Creates a new instance of the <see cref="EventMessage"/> class.
    /// </summary>
    protected EventMessage()
    {
        // Defaults to the local creation time in UTC; a deserializer that sets TimeStamp
        // afterwards replaces this value.
        TimeStamp = DateTime.UtcNow;
    }

    /// <summary>The UTC DateTime when the event last occured on the <i>Originator</i>.</summary>
    public DateTime TimeStamp { get; set; }
}
