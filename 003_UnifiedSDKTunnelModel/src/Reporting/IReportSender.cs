/*
 * Contract for sending tracked events: it sets a topic, replaces endpoints asynchronously, and
 * tracks named events with property maps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnifiedSDK.Tunnel.Model.Reporting
{
    public interface IReportSender
    {
        void UpdateTopic(string topic);
        Task UpdateReportEndpoints(IEnumerable<Uri> endpoints);
        void Track( string eventName, IReadOnlyDictionary<string, object> properties );
    }
}
