using System;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Event data for a change of the module state.
/// </summary>
public class ModuleStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// Only this assembly can create it; the state cannot change afterwards.
    /// </summary>
    internal ModuleStateChangedEventArgs(State state)
    {
            this.State = state;
    }

    /// <summary>
    /// Gets the new state.
    /// </summary>
    public State State { get; }
}
