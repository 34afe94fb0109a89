using System;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents the Event.Confirm RPC method request data.
/// </summary>
[Serializable]
[XmlRoot("Confirm")]
public class ConfirmRequest
{
    /// <summary>
    /// Creates a new instance of <see cref="ConfirmRequest" />.
    /// </summary>
    public ConfirmRequest()
    {

    }

    /// <summary>
    /// Creates a new instance of <see cref="ConfirmRequest" />.
    /// </summary>
    /// <param name="eventId">The event ID.</param>
    public ConfirmRequest(string eventId)
    {
        // No check is made here, so a null or empty event ID is stored as given.
        EventId = eventId;
    }

    /// <summary>
    /// The event ID.
    /// </summary>
    public string EventId { get; set; }
}
