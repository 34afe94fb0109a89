// Written for the callers in 014 (no file held it): the tracking events, made by Foundation.Common.Data.DataContract.Create.
namespace Vpn.Client.Interface.Tracking
{
    public interface IUIClickEvent
    {
        string Action { get; set; }

        string Placement { get; set; }

        string Notes { get; set; }
    }

    public interface IUIClickWithErrorEvent : IUIClickEvent
    {
        string Error { get; set; }
    }

    public interface IUISwitchClickEvent : IUIClickEvent
    {
        bool Enabled { get; set; }
    }

    public interface IUIViewEvent
    {
        string Placement { get; set; }

        string Notes { get; set; }
    }
}
