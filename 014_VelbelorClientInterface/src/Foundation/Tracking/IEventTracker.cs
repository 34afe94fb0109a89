// Written for the callers in 014 (no file held it): sends analytics events, either an event object
// (a tracking interface made by DataContract.Create) or a named set of values.
using System.Collections.Generic;

namespace Foundation.Tracking
{
    public interface IEventTracker
    {
        void Track(object trackingEvent);

        void Track(string eventName, IReadOnlyDictionary<string, object> data);
    }
}
