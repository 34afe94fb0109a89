/*
 * Firewall operations that permit or forbid a socket, and that permit an adapter index or a
 * process path, each of the latter returning an IDisposable handle.
 */
using System;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;

namespace UnifiedSDK.Tunnel.Model.Wfp
{
    internal interface IConsumeFirewallRules
    {
        void PermitSocket(SocketInfo socketInfo);

        void ForbidSocket(SocketInfo socketInfo);

        IDisposable PermitNetworkAdapter(int networkAdapterIndex);

        IDisposable PermitProcess(string path);
    }
}
