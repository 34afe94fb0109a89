/*
 * Announces the start and the end of a filtering thread as two parameterless events.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IFilteringThreadEvents
    {
        event EventHandler ThreadStart;
        event EventHandler ThreadEnd;
    }
}
