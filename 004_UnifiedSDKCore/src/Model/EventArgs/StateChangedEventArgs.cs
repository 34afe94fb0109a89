using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Events;
using System;

namespace UnifiedSDK.Core.Model.EventArgs
{
    /// <summary>
    /// Represents event arguments relating to VPN connection state changes.
    /// </summary>
    public class StateChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// All four properties read through to this object on access: a null state fails on the
        /// first read, not at construction, and later changes to it are visible.
        /// </summary>
        private readonly StateChanged state;

        /// <summary>
        /// Constructs event arguments relating to VPN connection state changes.
        /// </summary>
        /// <param name="state">The connection state.</param>
        public StateChangedEventArgs(StateChanged state)
        {
            this.state = state;
        }

        /// <summary>
        /// Gets the UTC time at which the event happened. ISO format e.g. 0yyyy-MM-dd'T'HH:mm:ss.fffzzzz.
        /// </summary>
        public DateTime TimeStamp => this.state.TimeStamp;

        /// <summary>
        /// Gets the state of the service (also used to indicate if the service is ready).
        /// </summary>
        public OperationalState State => this.state.State;

        /// <summary>
        /// Gets more details about the state.
        /// </summary>
        public OperationalError Error => this.state.Error;

        /// <summary>
        /// Gets the message associated with the state.
        /// </summary>
        public string Message => this.state.Message;
    }
}
