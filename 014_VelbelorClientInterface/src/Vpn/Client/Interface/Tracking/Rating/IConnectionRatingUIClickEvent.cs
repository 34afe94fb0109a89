// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Interface.Tracking.Rating
{
    public interface IConnectionRatingUIClickEvent : IUIClickEvent
    {
        string ServerName { get; set; }

        string Mode { get; set; }
    }
}
