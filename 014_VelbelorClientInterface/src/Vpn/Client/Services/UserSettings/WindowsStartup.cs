// Written for the RunOnWindowsLaunch setting (no file held its effect): the application's value in
// the current user's Run key of the registry, written when the setting changes.
using Microsoft.Win32;

namespace Vpn.Client.Services.UserSettings
{
    public sealed class WindowsStartup
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public WindowsStartup(IUserSettingsService userSettings, string applicationName, string executablePath)
        {
            userSettings.RunOnWindowsLaunch.ValueChanged += (sender, e) =>
            {
                using var key = Registry.CurrentUser.CreateSubKey(RunKey);

                if (e.Value)
                {
                    key.SetValue(applicationName, "\"" + executablePath + "\"");
                }
                else
                {
                    key.DeleteValue(applicationName, throwOnMissingValue: false);
                }
            };
        }
    }
}
