// Written for the callers in 014 (no file held it): the analytics events go to the client's log (no
// analytics endpoint is in any file): the event's type and its values as JSON.
using System.Collections.Generic;
using System.Linq;
using Foundation.Common.Serialization;
using NLog;

namespace Foundation.Tracking
{
    public sealed class LogEventTracker : IEventTracker, IMetaEventTracker
    {
        private static readonly ILogger Logger = LogManager.GetLogger("Tracking");

        public void Track(object trackingEvent)
        {
            // The events are proxies of tracking interfaces: their interface names the event.
            var eventType = trackingEvent.GetType().GetInterfaces().FirstOrDefault()?.Name ?? trackingEvent.GetType().Name;
            var values = trackingEvent.GetType().GetInterfaces()
                .SelectMany(type => type.GetProperties())
                .GroupBy(property => property.Name)
                .ToDictionary(group => group.Key, group => group.First().GetValue(trackingEvent));
            Logger.Info("{0} {1}", eventType, ObjectFormatter.FormatToJson(values));
        }

        public void Track(string eventName, IReadOnlyDictionary<string, object> data) =>
            Logger.Info("{0} {1}", eventName, ObjectFormatter.FormatToJson(data));
    }
}
