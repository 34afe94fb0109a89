/*
 * Numeric DNS record type and class codes, cast directly from and to the wire values.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client
{
    internal enum RecordType
    {
        Unknown = 0,
        A = 1,
        AAAA = 28,
        Any = 255
    }

    internal enum RecordClass
    {
        Unknown = 0,
        Internet = 1,
        Chaos = 3,
        Hesiod = 4,
        None = 254,
        Any = 255
    }
}
