/*
 * Is a defence module that keeps permit lists for adapters by index, for addresses and for
 * processes by path. Each Permit method has a matching Remove, and only addresses also have a
 * remove-all.
 */
using System;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IKillSwitchModule : IDefenceModule
    {
        void RemoveAdapterPermit(Int32 adapterIndex);
        void RemoveAddressPermit(IPAddress address);
        void RemoveProcessPermit(String processPath);
        void RemoveAllPermitAddresses();
        void PermitAdapter(Int32 adapterIndex);
        void PermitAddress(IPAddress address);
        void PermitProcess(String processPath);
    }
}
