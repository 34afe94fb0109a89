// Written for the callers in 014 (no file held it).
using Foundation.Common.Data;
using Vpn.Client.Interface.Tracking;

namespace Vpn.Client.Interface.Extensions
{
    /// <summary>
    /// Copies Action, Placement and Notes from a UIEventDescription into a new IUIClickEvent made
    /// by DataContract.Create; the description's Parameter is not copied.
    /// </summary>
    public static class UIEventDescriptionExtensions
    {
        public static IUIClickEvent CreateUIClickEvent(this UIEventDescription description)
        {
            var clickEvent = DataContract.Create<IUIClickEvent>();
            clickEvent.Action = description.Action;
            clickEvent.Placement = description.Placement;
            clickEvent.Notes = description.Notes;
            return clickEvent;
        }
    }
}
