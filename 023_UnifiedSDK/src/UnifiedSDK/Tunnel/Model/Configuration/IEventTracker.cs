/*
 * Contract for sending a named event together with its payload and the shared common properties.
 */
using System.Collections.Generic;
using UnifiedSDK.Tunnel.Model.Reporting;

namespace UnifiedSDK.Tunnel.Model.Configuration
{
    public interface IEventTracker
    {
        void Track(string eventName, IReadOnlyDictionary<string, object> payload, EventTrackingCommonProperties commonProperties);
    }
}
