/*
 * Defines two priority levels. By declaration order Protocol is 0 and Feature is 1, so reordering
 * the members swaps their values.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    internal enum FirewallModulePriority
    {
        Protocol,
        Feature,
    }
}
