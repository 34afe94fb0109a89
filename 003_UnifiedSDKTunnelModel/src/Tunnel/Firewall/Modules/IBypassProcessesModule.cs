/*
 * Is a firewall module that receives a process list through UpdateProcesses; IFirewall exposes two
 * instances of it.
 */
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IBypassProcessesModule : IFirewallModule
    {
        void UpdateProcesses(IEnumerable<String> processes);
    }
}
