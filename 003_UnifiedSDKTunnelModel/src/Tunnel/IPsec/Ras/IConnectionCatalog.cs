/*
 * Declares a single call that enumerates the currently active connections.
 */
using System.Collections.Generic;


namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    internal interface IConnectionCatalog
    {
        IEnumerable<IConnection> EnumerateActiveConnections();
    }
}
