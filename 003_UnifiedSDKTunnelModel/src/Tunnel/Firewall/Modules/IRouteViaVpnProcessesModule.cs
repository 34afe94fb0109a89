/*
 * Is a firewall module that receives a process list through UpdateProcesses, kept apart from the
 * bypass process modules.
 */
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IRouteViaVpnProcessesModule : IFirewallModule
    {
        void UpdateProcesses(IEnumerable<String> processes);
    }
}
