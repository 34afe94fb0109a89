using System;
using System.Collections.Generic;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Event data for a DNS query.
/// </summary>
internal sealed class DnsQueryEventArgs : EventArgs
{
    /// <summary>
    /// The list is kept as passed and may be null.
    /// </summary>
    internal DnsQueryEventArgs(List<string>? domainList)
    {
        DomainList = domainList;
    }

    /// <summary>
    /// Gets domain name
    /// </summary>
    internal List<string>? DomainList { get; }
}
