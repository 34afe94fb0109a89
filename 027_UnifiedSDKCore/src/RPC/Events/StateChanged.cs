using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents a <c>RPC.Event.StateChanged</c> event.
/// </summary>
[Serializable]
public class StateChanged : EventMessage
{
    /// <summary>
    /// Creates a new instance of <see cref="StateChanged"/>.
    /// </summary>
    public StateChanged()
    {

    }

    /// <summary>
    /// The new operation state.
    /// </summary>
    public OperationalState State { get; set; }

    /// <summary>
    /// THe last error encountered if any. Otherwise <see cref="OperationalError.NoError"/>.
    /// </summary>
    public OperationalError Error { get; set; }

    /// <summary>
    /// IF <see cref="Error"/> is different than <see cref="OperationalError.NoError"/>,
    /// a detailed description of the error encountered.
    /// </summary>
    public string Message { get; set; }
}
