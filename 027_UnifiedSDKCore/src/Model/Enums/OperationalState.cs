/*
 * Tunnel states plus Error; TunnelIdle, being zero, is the default.
 */
namespace UnifiedSDK.Core.Model.Enums
{
    public enum OperationalState
    {
        TunnelIdle,
        TunnelConnecting,
        TunnelConnected,
        TunnelDisconnected,
        Error
    }
}
