using UnifiedSDK.Core.RPC.Events;
using System;

namespace UnifiedSDK.Core.Model.EventArgs
{
    /// <summary>
    /// Represents the arguments for the event which indicates a socket event (open, send or receive) has occurred on the system.
    /// </summary>
    public class SocketEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructs the arguments for the event which indicates a socket event (open, send or receive) has occurred on the system.
        /// </summary>
        /// <param name="socket">The socket event details.</param>
        public SocketEventArgs(Socket socket)
        {
            // Stored as given, with no null check, and cannot be reassigned afterwards.
            this.Socket = socket;
        }

        /// <summary>
        /// The socket event.
        /// </summary>
        public Socket Socket { get; }
    }
}
