/*
 * Is the contract shared by all modules: Enable and Disable switch a module, IsEnabled and State
 * report its condition, and StateChanged announces changes.
 */
using System;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IFirewallModule
    {
        event EventHandler<ModuleStateChangedEventArgs> StateChanged;

        State State { get; }

        Boolean IsEnabled { get; }
        void Enable();

        void Disable();
    }
}
