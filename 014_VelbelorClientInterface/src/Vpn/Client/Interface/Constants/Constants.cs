// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Interface.Constants
{
    public static class ViewsConstants
    {
        public const string SupportView = "SupportView";
        public const string UpdateWallView = "UpdateWallView";
    }

    public static class ParameterConstants
    {
        public const string Placement = "Placement";
        public const string PaywallType = "PaywallType";
    }
}
