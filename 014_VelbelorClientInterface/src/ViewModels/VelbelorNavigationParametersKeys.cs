// Written for the callers in 014 (no file held it): navigation parameter keys of the Velbelor screens.
namespace Velbelor.Client.Interface.ViewModels
{
    internal static class VelbelorNavigationParametersKeys
    {
        public const string Notes = "Notes";
        public const string PaywallType = "PaywallType";
    }
}
