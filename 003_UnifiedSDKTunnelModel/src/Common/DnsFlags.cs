namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Flags of a DNS message header.
/// </summary>
internal struct DnsFlags
{
    private readonly ushort flags;

    public DnsFlags(ushort flags)
    {
        this.flags = flags;
    }

    internal bool IsQuery => (flags & 0b_1000_0000_0000_0000) == 0;

    /// <summary>
    /// Opcode is bits 11-14; for example 0x2800 yields 5.
    /// </summary>
    internal int OperationCode => (flags & 0b_0111_1000_0000_0000) >> 11;
}
