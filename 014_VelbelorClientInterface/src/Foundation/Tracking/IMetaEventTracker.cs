// Written for the callers in 014 (no file held it): the tracker of the tray icon's clicks.
namespace Foundation.Tracking
{
    public interface IMetaEventTracker
    {
        void Track(object trackingEvent);
    }
}
