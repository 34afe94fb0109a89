/*
 * Publishes receive and send events, and both carry IIPEventParameters.
 */
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IIPEvents
    {
        event ValueEventHandler<IIPEventParameters> IPReceive;
        event ValueEventHandler<IIPEventParameters> IPSend;
    }
}
