namespace UnifiedSDK.Tunnel.Model.Common.Networking.Ping;

/// <summary>
/// Flags of IP_OPTION_INFORMATION.
/// </summary>
internal enum IpFlags : byte
{
    None = 0
}
