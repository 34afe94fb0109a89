/*
 * Backs the split tunneling settings tab with two pending flags, bypass and route via VPN.
 * OnNavigatedTo loads them from the user settings, and the setters and confirmation logic keep
 * them from both being true. ApplyChangesInner writes them back, either when the base class calls
 * ApplyChanges while the view is active or through a back handler passed to the selection view.
 * Turning route via VPN on stores PreventIPLeaks in PreventIPLeaksRestore and clears it; turning
 * it off copies the stored value back. CheckIsReconnectRequired runs after every change to a flag.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Foundation.Annotations;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels.SplitTunneling;
using NavigationParameters = Prism.Regions.NavigationParameters;
using Velbelor.Client.Interface.Views.Settings;
using Vpn.Client.Services.UserSettings;
using Vpn.Client.Services.Dialogs;
using Vpn.Client.Services.Connection;

namespace Velbelor.Client.Interface.ViewModels.Settings
{
    /// <summary>
    /// View model for the split tunneling settings.
    /// </summary>
    internal sealed class SplitTunnelingViewModel
        : SettingsViewModelBase, ISettingsTabItemViewModel
    {
        private readonly IUserSettingsService userSettingsService;

        private readonly IConfirmationDialogService confirmationDialogService;

        /// <summary>
        /// These are pending edits, not yet saved. OnNavigatedTo loads them from ExcludeDomains and
        /// RouteDomains, and only ApplyChangesInner writes them back.
        /// </summary>
        private bool localBypassVpn;
        private bool localRouteViaVpn;

        /// <summary>
        /// This is true only between OnNavigatedTo and OnNavigatedFrom, and ApplyChanges does
        /// nothing while it is false.
        /// </summary>
        private bool isViewModelInitialized;

        private readonly string viewHeader;

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitTunnelingViewModel"/> class.
        /// </summary>
        /// <param name="userSettingsService">The user settings service.</param>
        /// <param name="reconnectService">The reconnect service.</param>
        /// <param name="confirmationDialogService">The confirmation dialog service.</param>
        public SplitTunnelingViewModel(
            IUserSettingsService userSettingsService,
            IReconnectService reconnectService,
            IConfirmationDialogService confirmationDialogService)
            : base(reconnectService)
        {
            this.userSettingsService = Check.NotNull(userSettingsService, nameof(userSettingsService));
            this.confirmationDialogService = Check.NotNull(confirmationDialogService, nameof(confirmationDialogService));

            viewHeader = LocalizedResources.Settings_SplitTunneling;
            isViewModelInitialized = false;
        }

        /// <summary>
        /// Gets the UI header text.
        /// </summary>
        public string Header => viewHeader;

        /// <summary>
        /// Indicates whether the split tunneling setting is allowed to be changed
        /// </summary>
        public bool IsSplitTunnelingAvailable
        {
            get
            {
                // Split tunneling can be changed only while LocalNetworkProtection is off.
                return !userSettingsService.LocalNetworkProtection.Value;
            }
        }

        /// <summary>
        /// Gets the navigate to exclude view command.
        /// </summary>
        public ICommand BypassVpnCommand => new DelegateCommand<UIEventDescription>(BypassVpnAction);

        /// <summary>
        /// Gets the navigate to route view command.
        /// </summary>
        public ICommand RouteViaVpnCommand => new DelegateCommand<UIEventDescription>(RouteViaVpnAction);

        /// <summary>
        /// Gets/sets the flag indicating if the apps exclusion is enabled.
        /// </summary>
        public bool BypassVpn
        {
            get
            {
                return localBypassVpn;
            }
            set
            {
                // Bypass changes at once, with no confirmation. Setting it true also clears the
                // route flag so both are never on; setting it false leaves route as it is.
                localBypassVpn = value;
                TrackSplitTunnelingEvent(LocalizedResources.UiEvent_LabelBypassVpn, value);
                RaisePropertyChanged(nameof(BypassVpn));

                if (value)
                {
                    localRouteViaVpn = false;
                    TrackSplitTunnelingEvent(LocalizedResources.UiEvent_LabelRouteViaVpn, false);
                    RaisePropertyChanged(nameof(RouteViaVpn));
                }

                CheckIsReconnectRequired();
            }
        }

        /// <summary>
        /// Gets/sets the flag indicating if the split tunneling feature is enabled.
        /// </summary>
        public bool RouteViaVpn
        {
            get
            {
                return localRouteViaVpn;
            }
            set
            {
                // The setter returns before any dialog closes, so the getter keeps the old value
                // until the user confirms.
                RouteViaVpnShowConfirmationAsync(value);
            }
        }

        /// <summary>
        /// Gets the number of split tunneling apps.
        /// </summary>
        public int BypassVpnCount => GetBypassVpnCount();

        /// <summary>
        /// Gets the number of routing apps.
        /// </summary>
        public int RouteViaVpnCount => GetRouteViaVpnCount();

        /// <summary>
        /// The outcome is applied after the optional dialog. When the dialog is declined, the field
        /// is left unchanged and only the property change notification is raised.
        /// </summary>
        private async void RouteViaVpnShowConfirmationAsync(bool value)
        {
            var dialogResult = true;
            // The dialog appears only when route is being turned on and PreventIPLeaks is on.
            // Turning it off, or turning it on with PreventIPLeaks off, skips the dialog and keeps
            // dialogResult true.
            if (value && userSettingsService.PreventIPLeaks.Value)
            {
                // ConfigureAwait(true) resumes on the captured context, so the fields are updated
                // and the property change events are raised there.
                dialogResult = await confirmationDialogService.ShowConfirmationDialog(
                    LocalizedResources.SplitTunnelingSelection_RouteViaVpn,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        LocalizedResources.SplitTunnelingSelection_RouteViaVpnConfirmationFormat,
                        LocalizedResources.Settings_PreventIPLeak,
                        LocalizedResources.SplitTunnelingSelection_RouteViaVpn),
                    okButtonText: LocalizedResources.Dialog_Proceed).ConfigureAwait(true);
            }

            if (dialogResult)
            {
                localRouteViaVpn = value;
                TrackSplitTunnelingEvent(LocalizedResources.UiEvent_LabelRouteViaVpn, value);

                if (value)
                {
                    localBypassVpn = false;
                    TrackSplitTunnelingEvent(LocalizedResources.UiEvent_LabelBypassVpn, false);
                    RaisePropertyChanged(nameof(BypassVpn));
                }

                CheckIsReconnectRequired();
            }
            // This is raised even after a decline, so a bound toggle that already flipped reads
            // back the unchanged stored value.
            RaisePropertyChanged(nameof(RouteViaVpn));
        }

        /// <summary>
        /// Called when this view is navigated to.
        /// </summary>
        /// <param name="navigationContext">
        /// The navigation context.
        /// </param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The flag is set before the settings load, so any ApplyChanges call from here on can
            // commit.
            isViewModelInitialized = true;

            // track page open
            TrackUIViewEvent(LocalizedResources.UiEvent_LabelSplitTunneling);

            // restore initial settings
            localBypassVpn = userSettingsService.ExcludeDomains.Value;
            // Reloading from the settings drops any edits from an earlier visit that were never
            // applied.
            localRouteViaVpn = userSettingsService.RouteDomains.Value;

            // IsReconnectDeclined is reset on each visit, before the reconnect check runs again.
            IsReconnectDeclined = false;
            CheckIsReconnectRequired();

            RaisePropertyChanged(nameof(BypassVpn));
            RaisePropertyChanged(nameof(RouteViaVpn));
            RaisePropertyChanged(nameof(BypassVpnCount));
            RaisePropertyChanged(nameof(RouteViaVpnCount));
            // The counts and availability are computed from the settings on every read, so they
            // are refreshed here, for example after returning from the selection view.
            RaisePropertyChanged(nameof(IsSplitTunnelingAvailable));
        }

        /// <summary>
        /// Called when this view is navigated from.
        /// </summary>
        /// <param name="navigationContext">
        /// The navigation context.
        /// </param>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            // Once the view is left, ApplyChanges no longer writes the pending flags.
            isViewModelInitialized = false;
        }

        private int GetBypassVpnCount()
        {
            // The count adds up entries marked Excluded in both the domain list and the process
            // list. For example, 2 excluded domains and 1 excluded process give 3.
            return userSettingsService.ExcludedDomainsList.Value.Count(x => x.Excluded) +
                userSettingsService.ExcludedProcessesList.Value.Count(x => x.Excluded);
        }

        private int GetRouteViaVpnCount()
        {
            // The count adds up entries marked Routed across the domain and process lists, the
            // same way as the bypass count.
            return userSettingsService.RoutedDomainsList.Value.Count(x => x.Routed) +
                userSettingsService.RoutedProcessesList.Value.Count(x => x.Routed);
        }

        private void TrackSplitTunnelingEvent(string label, bool value)
        {
            // Notes holds the new flag value as "true" or "false".
            var @event = new UIEventDescription
            {
                Action = label,
                Notes = value.ToString().ToLowerInvariant(),
                Placement = LocalizedResources.UiEvent_LabelSplitTunneling
            };
            TrackUIClickEvent(@event);
        }

        private void BypassVpnAction(UIEventDescription arg)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(SplitTunnelingSelectionView.NavigationParamKey,
                        SplitTunnelingSelectionType.BypassVpn);
            // The selection view receives whether there are unsaved flag changes, plus
            // ApplyChangesInner as a back handler so it can commit the pending flags.
            parameters.Add(SplitTunnelingSelectionView.NavigationSelectionChangedKey, IsSelectionChanged());
            parameters.Add(SplitTunnelingSelectionView.NavigationBackHandlerKey, new Action(ApplyChangesInner));
            NavigateTo<Views.Settings.SplitTunnelingSelectionView>(parameters);
        }

        private void RouteViaVpnAction(UIEventDescription arg)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(SplitTunnelingSelectionView.NavigationParamKey,
                        SplitTunnelingSelectionType.RouteViaVpn);
            // This is the same set of parameters as the bypass action, apart from the RouteViaVpn
            // selection type.
            parameters.Add(SplitTunnelingSelectionView.NavigationSelectionChangedKey, IsSelectionChanged());
            parameters.Add(SplitTunnelingSelectionView.NavigationBackHandlerKey, new Action(ApplyChangesInner));
            NavigateTo<Views.Settings.SplitTunnelingSelectionView>(parameters);
        }

        protected override void ApplyChanges()
        {
            // This guard skips writing while the view is not active, since the local flags may not
            // reflect the settings then.
            if (isViewModelInitialized)
            {
                ApplyChangesInner();
            }
        }

        private void ApplyChangesInner()
        {
            // PreventIPLeaks is adjusted only when RouteDomains actually changes. For example,
            // going from false to true with PreventIPLeaks on saves true to the restore slot and
            // clears PreventIPLeaks; a later change back to false restores it to true.
            if (userSettingsService.RouteDomains.Value != localRouteViaVpn)
            {
                if (localRouteViaVpn)
                {
                    userSettingsService.PreventIPLeaksRestore.Value = userSettingsService.PreventIPLeaks.Value;
                    userSettingsService.PreventIPLeaks.Value = false;
                }
                else
                {
                    userSettingsService.PreventIPLeaks.Value = userSettingsService.PreventIPLeaksRestore.Value;
                }
            }

            // The flags are written only after the comparison above, because that check needs the
            // old RouteDomains value.
            userSettingsService.ExcludeDomains.Value = localBypassVpn;
            userSettingsService.RouteDomains.Value = localRouteViaVpn;

            CheckIsReconnectRequired();
        }

        protected override bool IsSelectionChanged()
        {
            // This returns true when either pending flag differs from its saved setting.
            return userSettingsService.ExcludeDomains.Value != localBypassVpn ||
                userSettingsService.RouteDomains.Value != localRouteViaVpn;
        }
    }
}
