/*
 * Notifications for sockets, adapters and process paths being permitted or forbidden; each event
 * carries the affected socket info, adapter index or path in ValueEventArgs.
 */
using System;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;

namespace UnifiedSDK.Tunnel.Model.Wfp
{
    internal interface IFirewallRuleChangeObserver
    {
        event EventHandler<ValueEventArgs<SocketInfo>> SocketPermitted;

        event EventHandler<ValueEventArgs<SocketInfo>> SocketForbidden;

        event EventHandler<ValueEventArgs<int>> AdapterPermitted;

        event EventHandler<ValueEventArgs<int>> AdapterForbidden;

        event EventHandler<ValueEventArgs<string>> ProcessPermitted;

        event EventHandler<ValueEventArgs<string>> ProcessForbidden;
    }
}
