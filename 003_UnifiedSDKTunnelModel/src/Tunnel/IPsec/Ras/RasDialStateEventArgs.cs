/*
 * Event payload carrying one RasDialState value reported during dialing.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras
{
    internal sealed class RasDialStateEventArgs : EventArgs
    {
        internal RasDialState State { get; }

        public RasDialStateEventArgs(RasDialState state)
        {
            State = state;
        }
    }
}
