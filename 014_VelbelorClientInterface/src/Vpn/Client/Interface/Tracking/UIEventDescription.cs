// Written for the callers in 014 (no file held it): what a view hands to a command for tracking: the action, where it
// happened, notes, and the command's own argument (Parameter).
namespace Vpn.Client.Interface.Tracking
{
    public class UIEventDescription
    {
        public string Action { get; set; }

        public string Placement { get; set; }

        public string Notes { get; set; }

        public object Parameter { get; set; }
    }
}
