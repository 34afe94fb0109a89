// Written for the callers in 014 (no file held it): the navigation keys of the add-domain dialog.
namespace Vpn.Client.Interface.ViewModels.SplitTunneling
{
    public static class NavigationParameters
    {
        public const string Action = "Action";
        public const string Type = "Type";
    }
}
