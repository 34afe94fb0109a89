/*
 * Event arguments that carry the RasConnection a connection event refers to, exposed read-only and
 * fixed at construction.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Interop.Ras
{
    internal sealed class RasConnectionEventArgs : EventArgs
    {
        private readonly RasConnection connection;

        public RasConnectionEventArgs(RasConnection connection)
        {
            this.connection = connection;
        }

        public RasConnection Connection => connection;
    }
}
