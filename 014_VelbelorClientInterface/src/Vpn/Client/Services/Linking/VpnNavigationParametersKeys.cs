// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Services.Linking
{
    public static class VpnNavigationParametersKeys
    {
        public const string ShowLinkingDialog = "ShowLinkingDialog";
    }
}
