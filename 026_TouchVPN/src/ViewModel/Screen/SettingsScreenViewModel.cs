/*
 * Backs a settings screen that edits the VPN protocol, two mutually exclusive split-tunneling
 * modes and the run-on-startup flag. On navigation in it loads the stored values from the settings
 * provider, falls back to the Undefined protocol name when the stored one is blank or is not a
 * VpnProtocol name, and re-evaluates whether a reconnect is needed. Edits stay in local fields
 * until ApplyChanges writes them to the settings provider, and only when they differ from the
 * stored values. The two split-tunneling commands open the selection screen with the mode, the
 * current changed state and ApplyChanges as a callback.
 */
using Mystique.Infrastructure.MystiqueSettings;
using Mystique.Infrastructure.Startup;
using Mystique.Infrastructure.UserSettings;
using Mystique.Navigation;
using Mystique.Storage.Sdk;
using Mystique.Vpn;
using NLog;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TouchVPN.Enums;
using TouchVPN.Screen;
using TouchVPN.Screen.SplitTunneling;

namespace TouchVPN.ViewModel.Screen
{
    public class SettingsScreenViewModel : SettingsViewModelBase
    {
        private readonly IStartupProvider startupProvider;
        private readonly ISettingsProvider settingsProvider;
        private readonly INavigationService navigationService;
        private readonly ILogger logger;

        private string selectedProtocol;
        private bool bypassVpn;
        private bool routeViaVpn;
        private bool runOnStartup;

        public SettingsScreenViewModel(IStartupProvider startupProvider, INavigationService navigationService, ILocationStorage locationStorage, ISettingsProvider settingsProvider, IVpnConnectionService vpnConnectionService, ILogger logger) : base(navigationService, vpnConnectionService, locationStorage, settingsProvider)
        {
            this.startupProvider = startupProvider;
            this.navigationService = navigationService;
            this.settingsProvider = settingsProvider;
            this.logger = logger;
        }

        /// <summary>
        /// Holds the names of the VpnProtocol members, including Undefined, which are the same
        /// strings SelectedProtocol stores and compares.
        /// </summary>
        public static IEnumerable<string> ProtocolList => Enum.GetNames(typeof(VpnProtocol));

        public ICommand StartupCommand
        {
            get
            {
                // A new command is built on each read. It toggles startup from the provider's
                // current setting, not from the RunOnStartup property.
                return new DelegateCommand(StartupCommandExecuted);
            }
        }

        public ICommand BypassVpnCommand
        {
            get
            {
                return new DelegateCommand(BypassVpnCommandExecuted);
            }
        }

        public ICommand RouteViaVpnCommand
        {
            get
            {
                return new DelegateCommand(RouteViaVpnCommandExecuted);
            }
        }

        /// <summary>
        /// Computed from the stored lists on every read, not from local state, so the view only
        /// sees new counts when PropertyChanged is raised for them, as OnNavigatedTo does.
        /// </summary>
        public int BypassVpnCount
        {
            get
            {
                return CountBypassVpnSelectedItems();
            }
        }

        public int RouteViaVpnCount
        {
            get
            {
                return CountRouteViaVpnSelectedItems();
            }
        }

        public string SelectedProtocol
        {
            get => selectedProtocol;
            set
            {
                SetProperty(ref selectedProtocol, value);
                // Recomputed after every change so IsReconnectRequired follows the edit
                // immediately.
                CheckIsReconnectRequired();
            }
        }

        public bool BypassVpn
        {
            get => bypassVpn;
            // Setting true clears RouteViaVpn through its field, so both modes are never on after
            // an edit. Setting false leaves the other flag alone, so both can be off.
            // PropertyChanged is raised even when the value is unchanged.
            set
            {
                bypassVpn = value;
                RaisePropertyChanged(nameof(BypassVpn));
                if (value)
                {
                    routeViaVpn = false;
                    RaisePropertyChanged(nameof(RouteViaVpn));
                }
                CheckIsReconnectRequired();
            }
        }

        public bool RouteViaVpn
        {
            get => routeViaVpn;
            set
            {
                routeViaVpn = value;
                RaisePropertyChanged(nameof(RouteViaVpn));
                if (value)
                {
                    bypassVpn = false;
                    RaisePropertyChanged(nameof(BypassVpn));
                }
                CheckIsReconnectRequired();
            }
        }

        public bool RunOnStartup
        {
            get => runOnStartup;
            // Loaded only in OnNavigatedTo. StartupCommand reads and changes the provider directly
            // and doesn't update this property.
            set => SetProperty(ref runOnStartup, value);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            RunOnStartup = startupProvider.ReadStartupSetting();
            SelectedProtocol = settingsProvider.SelectedProtocol;
            // Writing the backing fields skips the setters, so the stored pair is loaded as is
            // without one flag clearing the other. PropertyChanged for both is raised below.
            bypassVpn = settingsProvider.IsBypassVpnEnabled;
            routeViaVpn = settingsProvider.IsRouteViaVpnEnabled;

            // For example, a stored value of "" or a name not in VpnProtocol becomes "Undefined".
            // Because that then differs from the stored value, IsSelectionChanged returns true
            // until ApplyChanges stores the fallback.
            if (string.IsNullOrWhiteSpace(SelectedProtocol) || !Enum.IsDefined(typeof(VpnProtocol), SelectedProtocol))
            {
                SelectedProtocol = VpnProtocol.Undefined.ToString();
            }

            CheckIsReconnectRequired();
            RaisePropertyChanged(nameof(BypassVpn));
            RaisePropertyChanged(nameof(RouteViaVpn));
            RaisePropertyChanged(nameof(BypassVpnCount));
            RaisePropertyChanged(nameof(RouteViaVpnCount));
        }

        protected override bool IsSelectionChanged()
        {
            // Protocols are compared as strings with ordinary equality, so a name that differs
            // only in letter case counts as a change.
            return settingsProvider.IsBypassVpnEnabled != BypassVpn ||
                        settingsProvider.IsRouteViaVpnEnabled != RouteViaVpn ||
                        settingsProvider.SelectedProtocol != SelectedProtocol;
        }

        protected override void ApplyChanges()
        {
            try
            {
                if (IsSelectionChanged())
                {
                    settingsProvider.IsBypassVpnEnabled = BypassVpn;
                    settingsProvider.IsRouteViaVpnEnabled = RouteViaVpn;
                    settingsProvider.SelectedProtocol = SelectedProtocol;
                }

                // Re-run after storing so the reconnect flag reflects the stored values.
                CheckIsReconnectRequired();
            }
            catch (MystiqueSettingsException ex)
            {
                // Neither handler rethrows. A failed write is only logged, and callers such as the
                // reconnect flow carry on.
                logger.Error(ex, "Something went wrong during setting the split tunneling settings.");
            }
            catch (Exception exception)
            {
                logger.Error(exception);
            }
        }

        private int CountBypassVpnSelectedItems()
        {
            // A null list counts as zero. For example, 2 bypassed domains and null processes give
            // 2.
            int domainsListCounter = settingsProvider.BypassedDomains?.Count ?? 0;
            int processesListCounter = settingsProvider.BypassedProcesses?.Count ?? 0;

            return domainsListCounter + processesListCounter;
        }

        private int CountRouteViaVpnSelectedItems()
        {
            int domainsListCounter = settingsProvider.RoutedDomains?.Count ?? 0;
            int processesListCounter = settingsProvider.RoutedProcesses?.Count ?? 0;

            return domainsListCounter + processesListCounter;
        }

        private void StartupCommandExecuted()
        {
            if (startupProvider.ReadStartupSetting())
            {
                // The returned task is not awaited, so the command returns before the change
                // completes and any failure of the task is not observed here.
                startupProvider.RemoveFromStartupAsync().ConfigureAwait(false);
            }
            else
            {
                startupProvider.AddToStartupAsync().ConfigureAwait(false);
            }
        }

        private void BypassVpnCommandExecuted()
        {
            // IsSelectionChanged is evaluated when the command runs, not when the target screen
            // reads it. ApplyChanges is passed as a delegate bound to this instance.
            var parameters = new NavigationParameters
            {
                { "SplitTunnelingSelectionType", SplitTunnelingSelectionType.BypassVpn },
                { "SplitTunnelingIsSelectionChanged", IsSelectionChanged() },
                { "ApplyChangesAction", new Action(ApplyChanges) }
            };
            navigationService.NavigateMainRegion<SplitTunnelingSelectionScreen>(parameters);
        }

        private void RouteViaVpnCommandExecuted()
        {
            var parameters = new NavigationParameters
            {
                { "SplitTunnelingSelectionType", SplitTunnelingSelectionType.RouteViaVpn },
                { "SplitTunnelingIsSelectionChanged", IsSelectionChanged() },
                { "ApplyChangesAction", new Action(ApplyChanges) }
            };
            navigationService.NavigateMainRegion<SplitTunnelingSelectionScreen>(parameters);
        }
    }
}
