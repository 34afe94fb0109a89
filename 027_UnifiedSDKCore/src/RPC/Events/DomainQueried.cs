using System;
using System.Collections.Generic;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents a <c>RPC.Event.DomainQueried</c> event.
/// </summary>
[Serializable]
public class DomainQueried
{
    /// <summary>
    /// Creates a new instance of <see cref="DomainQueried"/>.
    /// </summary>
    public DomainQueried()
    {
        // Starts with an empty list, so a freshly built instance never has a null DomainList
        // unless the setter assigns null.
        DomainList = new List<string>();
    }

    /// <summary>
    /// Domain list.
    /// </summary>
    public List<string> DomainList { get; set; }
}
