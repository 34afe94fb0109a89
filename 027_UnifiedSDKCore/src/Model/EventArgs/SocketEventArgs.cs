/*
 * Event arguments that give subscribers the wrapped Socket event object unchanged.
 */
using System;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.Model.EventArgs
{
    public class SocketEventArgs : System.EventArgs
    {
        private readonly Socket _socket;

        public SocketEventArgs(Socket socket)
        {
            _socket = socket;
        }

        public Socket Socket => _socket;
    }
}
