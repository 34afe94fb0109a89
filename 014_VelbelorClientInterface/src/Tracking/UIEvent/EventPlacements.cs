// Written for the callers in 014 (no file held it): placements of tracked dialog events.
namespace Velbelor.Client.Interface.Tracking.UIEvent
{
    internal static class EventPlacements
    {
        public const string RatingDialog = "RatingDialog";
        public const string ReconnectDialog = "ReconnectDialog";
    }
}
