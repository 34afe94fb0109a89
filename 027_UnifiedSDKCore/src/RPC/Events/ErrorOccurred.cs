using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents the acceptable structure for a <c>RPC.Event.ErrorOccured</c> message.
/// </summary>
[Serializable]
public class ErrorOccurred : EventMessage
{
    /// <summary>
    /// Creates a new insance of <see cref="ErrorOccurred"/>.
    /// </summary>
    public ErrorOccurred()
    {

    }

    /// <summary>
    /// The latest operational error encountered.
    /// </summary>
    public OperationalError Error { get; set; }

    /// <summary>
    /// A description of the operational issue.
    /// </summary>
    public string Message { get; set; }
}
