// Written for the callers in 014 (no file held it): the user's VPN settings in the settings file.
// The connection service hands them to UnifiedSDK.Service (kill switch, IP-leak and local-network
// protection, the split-tunnelling lists).
using System;
using System.Collections.Generic;
using Foundation.Common.Settings;

namespace Vpn.Client.Services.UserSettings
{
    /// <summary>
    /// Each setting is created once, here, from the store. The stored key is the property's own
    /// name, so renaming a property changes the key its value is read and written under. The flags
    /// start off, the protocol starts as "auto" and the lists start empty until the store holds a
    /// value.
    /// </summary>
    public sealed class UserSettingsService : IUserSettingsService
    {
        /// <summary>
        /// The store is used only in this constructor. The setting objects it returns are kept and
        /// shared by every caller of this service, so a change made through one caller is seen by
        /// all.
        /// </summary>
        public UserSettingsService(JsonSettingsStore store)
        {
            AutoConnectOnStartup = store.Setting(nameof(AutoConnectOnStartup), false);
            ReconnectAutomatically = store.Setting(nameof(ReconnectAutomatically), false);
            RunOnWindowsLaunch = store.Setting(nameof(RunOnWindowsLaunch), false);
            KillSwitch = store.Setting(nameof(KillSwitch), false);
            PreventIPLeaks = store.Setting(nameof(PreventIPLeaks), false);
            PreventIPLeaksRestore = store.Setting(nameof(PreventIPLeaksRestore), false);
            LocalNetworkProtection = store.Setting(nameof(LocalNetworkProtection), false);
            ExcludeDomains = store.Setting(nameof(ExcludeDomains), false);
            RouteDomains = store.Setting(nameof(RouteDomains), false);
            TurnOnForSafeHotspots = store.Setting(nameof(TurnOnForSafeHotspots), false);
            TurnOnForUnsafeHotspots = store.Setting(nameof(TurnOnForUnsafeHotspots), false);
            // "auto" is one of the protocol names that VpnProtocolOptionsResponse can list, so the
            // default fits the options the service offers.
            Protocol = store.Setting(nameof(Protocol), "auto");
            // The type argument is given explicitly because Array.Empty<T>() is a T[]. Without it,
            // inference would produce an ISetting<T[]>, which does not match the property's
            // ISetting<IReadOnlyCollection<T>> type. The same holds for the three lines below.
            ExcludedDomainsList = store.Setting<IReadOnlyCollection<ExcludedDomain>>(nameof(ExcludedDomainsList), Array.Empty<ExcludedDomain>());
            ExcludedProcessesList = store.Setting<IReadOnlyCollection<ExcludedProcess>>(nameof(ExcludedProcessesList), Array.Empty<ExcludedProcess>());
            RoutedDomainsList = store.Setting<IReadOnlyCollection<RoutedDomain>>(nameof(RoutedDomainsList), Array.Empty<RoutedDomain>());
            RoutedProcessesList = store.Setting<IReadOnlyCollection<RoutedProcess>>(nameof(RoutedProcessesList), Array.Empty<RoutedProcess>());
        }

        public ISetting<bool> AutoConnectOnStartup { get; }

        public ISetting<bool> ReconnectAutomatically { get; }

        public ISetting<bool> RunOnWindowsLaunch { get; }

        public ISetting<bool> KillSwitch { get; }

        public ISetting<bool> PreventIPLeaks { get; }

        public ISetting<bool> PreventIPLeaksRestore { get; }

        public ISetting<bool> LocalNetworkProtection { get; }

        public ISetting<bool> ExcludeDomains { get; }

        public ISetting<bool> RouteDomains { get; }

        public ISetting<bool> TurnOnForSafeHotspots { get; }

        public ISetting<bool> TurnOnForUnsafeHotspots { get; }

        public ISetting<string> Protocol { get; }

        public ISetting<IReadOnlyCollection<ExcludedDomain>> ExcludedDomainsList { get; }

        public ISetting<IReadOnlyCollection<ExcludedProcess>> ExcludedProcessesList { get; }

        public ISetting<IReadOnlyCollection<RoutedDomain>> RoutedDomainsList { get; }

        public ISetting<IReadOnlyCollection<RoutedProcess>> RoutedProcessesList { get; }

        /// <summary>
        /// This reads KillSwitch.Value on every call, so it always reports the stored value at that
        /// moment. It keeps no state of its own.
        /// </summary>
        public bool IsKillSwitchEnabled => KillSwitch.Value;
    }
}
