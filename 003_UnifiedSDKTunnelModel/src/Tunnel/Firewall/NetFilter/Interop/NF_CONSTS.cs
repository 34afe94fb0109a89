/*
 * Defines inline buffer lengths: 16 bytes is enough for an IPv6 address, and 28 bytes sizes the
 * wider address buffers.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    internal enum NF_CONSTS : int
    {
        NF_MAX_ADDRESS_LENGTH = 28,
        NF_MAX_IP_ADDRESS_LENGTH = 16
    }
}
