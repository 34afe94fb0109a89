/*
 * Carries one tracked event as sent to the reporting endpoint: its name under "event", an optional
 * timestamp under "ts" and its properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Reporting.Model
{
    [DataContract]
    public sealed class ReportingEvent
    {
        [DataMember(Name = "event")]
        public string EventName { get; set; }

        [DataMember(Name = "ts")]
        public long? Timestamp { get; set; }

        [DataMember(Name = "properties")]
        public IReadOnlyDictionary<string, object> Properties { get; set; }
    }
}
