/*
 * Turns firewall permit and forbid calls into events, so observers learn which sockets, adapter
 * indexes and process paths are allowed. Socket calls raise one event each. Adapter and process
 * permits return a handle built from a callback that raises the matching forbidden event with the
 * same value, pairing each permit with its revocation. When an event has no subscribers, nothing
 * is raised.
 */
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common;
using System;

namespace UnifiedSDK.Tunnel.Model.Wfp;

internal sealed class FirewallRuleChangeObserver : IFirewallRuleChangeObserver, IConsumeFirewallRules
{
    public event EventHandler<ValueEventArgs<SocketInfo>>? SocketPermitted;
    public event EventHandler<ValueEventArgs<SocketInfo>>? SocketForbidden;
    public event EventHandler<ValueEventArgs<int>>? AdapterPermitted;
    public event EventHandler<ValueEventArgs<int>>? AdapterForbidden;
    public event EventHandler<ValueEventArgs<string>>? ProcessPermitted;
    public event EventHandler<ValueEventArgs<string>>? ProcessForbidden;

    public void PermitSocket(SocketInfo socketInfo) => SocketPermitted?.Invoke(this, new(socketInfo));
    public void ForbidSocket(SocketInfo socketInfo) => SocketForbidden?.Invoke(this, new(socketInfo));
    public IDisposable PermitNetworkAdapter(int networkAdapterIndex)
    {
        AdapterPermitted?.Invoke(this, new(networkAdapterIndex));
        // The lambda captures the index, so the forbidden event later reports the same adapter
        // that was permitted.
        return Disposable.Create(() => AdapterForbidden?.Invoke(this, new(networkAdapterIndex)));
    }

    public IDisposable PermitProcess(string path)
    {
        ProcessPermitted?.Invoke(this, new(path));
        return Disposable.Create(() => ProcessForbidden?.Invoke(this, new(path)));
    }
}
