// Written for the callers in 014 (no file held it): names of the tracked settings actions and placements, and the
// keys of the settings confirmation dialogs.
namespace Velbelor.Client.Interface.Services
{
    internal static class VelbelorConstants
    {
        /// <summary>{0}: the action, {1}: the new value ("true"/"false").</summary>
        public const string SettingActionNameAnalyticFormat = "{0}_{1}";
    }

    internal static class VelbelorUIActionConstants
    {
        public const string ActivateAlwaysOnVpn = "ActivateAlwaysOnVpn";
        public const string ActivateIPLeakProtection = "ActivateIPLeakProtection";
        public const string ActivateKillSwitch = "ActivateKillSwitch";
        public const string ActivateKillSwitchUnsafeWifi = "ActivateKillSwitchUnsafeWifi";
        public const string ActivateLocalNetworkProtection = "ActivateLocalNetworkProtection";
        public const string ActivateRunAppWindowsLaunch = "ActivateRunAppWindowsLaunch";
        public const string DisableKillSwitchSafeWifi = "DisableKillSwitchSafeWifi";
        public const string OpenVPNFeature = "OpenVPNFeature";
        public const string ShowPrivacyPolicy = "ShowPrivacyPolicy";
        public const string ShowTermsOfService = "ShowTermsOfService";
    }

    internal static class VelbelorUIPlacementConstants
    {
        public const string AdvancedSettings = "AdvancedSettings";
        public const string GeneralSettings = "GeneralSettings";
    }

    internal static class VelbelorDialogKeyConstants
    {
        public const string ConfirmationSwitchedOffText = "ConfirmationSwitchedOffText";
        public const string KillSwitch = "KillSwitch";
    }
}
