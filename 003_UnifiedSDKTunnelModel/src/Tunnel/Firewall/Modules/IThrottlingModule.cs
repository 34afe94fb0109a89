/*
 * Is a firewall module that registers SpeedLimit entries and assigns processes to a limit by id.
 * It clears or deletes limits one at a time or all at once, and Configure applies a
 * ThrottlingConfiguration.
 */
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    public interface IThrottlingModule : IFirewallModule
    {
        void AddProcess(string processName, int speedLimitId);
        void ClearAllLimits();
        void ClearSpeedLimit(int clientId);
        void Configure(ThrottlingConfiguration config);
        void DeleteSpeedLimit(int clietnId);
        void DeleteAll();
        void RemoveProcess(string processName);
        void RegisterSpeedLimit(SpeedLimit limit);
    }
}
