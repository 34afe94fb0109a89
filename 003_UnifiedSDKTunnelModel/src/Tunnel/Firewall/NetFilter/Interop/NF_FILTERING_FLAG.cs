/*
 * Defines filtering bit flags. NF_ALLOW is 0, meaning the NF_BLOCK bit is absent, and every other
 * value is a single bit to be combined with OR. For example, NF_FILTER |
 * NF_INDICATE_CONNECT_REQUESTS = 0x12.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop
{
    internal enum NF_FILTERING_FLAG : int
    {
        NF_ALLOW            = 0x00000000,
        NF_BLOCK            = 0x00000001,

        NF_FILTER           = 0x00000002,
        NF_SUSPENDED        = 0x00000004,
        NF_OFFLINE          = 0x00000008,

        NF_INDICATE_CONNECT_REQUESTS = 0x00000010,
        NF_DISABLE_REDIRECT_PROTECTION = 0x00000020,
        NF_PEND_CONNECT_REQUEST = 0x00000040,
        NF_FILTER_AS_IP_PACKETS = 0x00000080,
        NF_READONLY         = 0x00000100,
        NF_CONTROL_FLOW     = 0x00000200,
        NF_REDIRECT         = 0x00000400
    }
}
