// Written for the callers in 014 (no file held it): the user's VPN settings.
using System.Collections.Generic;
using Foundation.Common.Settings;

namespace Vpn.Client.Services.UserSettings
{
    public interface IUserSettingsService
    {
        ISetting<bool> AutoConnectOnStartup { get; }

        ISetting<bool> ReconnectAutomatically { get; }

        ISetting<bool> RunOnWindowsLaunch { get; }

        ISetting<bool> KillSwitch { get; }

        ISetting<bool> PreventIPLeaks { get; }

        ISetting<bool> PreventIPLeaksRestore { get; }

        ISetting<bool> LocalNetworkProtection { get; }

        ISetting<bool> ExcludeDomains { get; }

        ISetting<bool> RouteDomains { get; }

        ISetting<bool> TurnOnForSafeHotspots { get; }

        ISetting<bool> TurnOnForUnsafeHotspots { get; }

        ISetting<string> Protocol { get; }

        ISetting<IReadOnlyCollection<ExcludedDomain>> ExcludedDomainsList { get; }

        ISetting<IReadOnlyCollection<ExcludedProcess>> ExcludedProcessesList { get; }

        ISetting<IReadOnlyCollection<RoutedDomain>> RoutedDomainsList { get; }

        ISetting<IReadOnlyCollection<RoutedProcess>> RoutedProcessesList { get; }

        /// <summary>Whether the kill switch is on (its Wi-Fi hotspot options apply only then).</summary>
        bool IsKillSwitchEnabled { get; }
    }
}
