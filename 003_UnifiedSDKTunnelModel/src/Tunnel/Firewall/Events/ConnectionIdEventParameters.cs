/*
 * Read-only implementation of IConnectionIdEventParameters, the payload that the TCP and UDP
 * CanReceive and CanSend events carry.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal class ConnectionIdEventParameters : IConnectionIdEventParameters
    {
        internal ConnectionIdEventParameters(ulong connectionId)
        {
            this.ConnectionId = connectionId;
        }

        #region IConnectionIdEventParameters

        public ulong ConnectionId { get; }

        #endregion
    }
}
