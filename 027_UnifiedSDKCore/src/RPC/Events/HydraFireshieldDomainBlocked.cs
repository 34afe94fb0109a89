using System;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents a <c>RPC.Event.HydraFireshieldCloakDomainBlocked</c> event.
/// </summary>
[Serializable]
public class HydraFireshieldDomainBlocked
{
    /// <summary>
    /// Creates a new instance of <see cref="HydraFireshieldDomainBlocked"/>.
    /// </summary>
    public HydraFireshieldDomainBlocked()
    {

    }

    /// <summary>
    /// Creates a new instance of <see cref="HydraFireshieldDomainBlocked"/>.
    /// </summary>
    /// <param name="count"></param>
    public HydraFireshieldDomainBlocked(long count)
    {
        // The count is stored as given; negative values are not rejected.
        DomainBlockedCount = count;
    }

    /// <summary>
    /// Domain blocked count.
    /// </summary>
    public long DomainBlockedCount { get; set; }
}
