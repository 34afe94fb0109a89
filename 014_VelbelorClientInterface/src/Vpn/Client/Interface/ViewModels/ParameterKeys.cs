// Written for the callers in 014 (no file held it): navigation parameter keys.
namespace Vpn.Client.Interface.ViewModels
{
    public static class KnownParameterKeys
    {
        public const string StackTrace = "StackTrace";
    }

    public static class Parameters
    {
        public const string Placement = "Placement";
        public const string PaywallType = "PaywallType";
        public const string PresentMode = "PresentMode";
    }
}
