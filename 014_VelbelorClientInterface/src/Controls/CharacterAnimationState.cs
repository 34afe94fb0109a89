namespace Velbelor.Client.Interface.Controls
{
    /// <summary>
    /// Specifies the Globe's character animation state.
    /// </summary>
    public enum CharacterAnimationState
    {
        /// <summary>Changes the character immediately to top state.</summary>
        None,

        /// <summary>Triggers the Character's VPN Connection animation.</summary>
        AnimatingConnection,

        /// <summary>Triggers the Character's "Going to Connect" animation.</summary>
        AnimatingToConnect,

        /// <summary>Triggers the Character's "Going to Disconnect" animation.</summary>
        AnimatingToDisconnect,

        /// <summary>Triggers the Character's "Going to Error" animation.</summary>
        AnimatingToError,

        /// <summary>Triggers the Character's "Dismissing Error" animation.</summary>
        DismissingError
    }
}
