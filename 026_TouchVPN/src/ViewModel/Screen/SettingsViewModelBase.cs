/*
 * Shared base for settings view models that decides whether pending edits need a VPN reconnect.
 * Subclasses supply IsSelectionChanged and ApplyChanges. CheckIsReconnectRequired sets
 * IsReconnectRequired only while the connection state is CONNECTED and the subclass reports
 * changes, and it re-runs on every connection state event while subscribed. The subscription is
 * added in OnNavigatedTo and removed in OnNavigatedFrom, so derived overrides must call these base
 * methods. When the screen is left, changes are applied right away unless a reconnect is pending;
 * otherwise ReconnectCommand applies them, returns to the home screen and reconnects with the
 * stored token, carrier, location and protocol.
 */
using Mystique.Infrastructure.MystiqueSettings;
using Mystique.Navigation;
using Mystique.Storage.Sdk;
using Mystique.Vpn;
using Mystique.Vpn.EventArgs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TouchVPN.Screen;

namespace TouchVPN.ViewModel.Screen
{
    public abstract class SettingsViewModelBase : BindableBase, INavigationAware
    {
        private readonly INavigationService navigationService;
        private readonly IVpnConnectionService vpnConnectionService;
        private readonly ILocationStorage locationStorage;
        private readonly ISettingsProvider settingsProvider;

        private bool isReconnectRequired;
        /// <summary>
        /// Reset to false whenever the check finds a reconnect required, so a decline holds only
        /// until the next such check.
        /// </summary>
        private bool isReconnectDeclined;
        private bool reconnectionInProgress;

        public SettingsViewModelBase(INavigationService navigationService, IVpnConnectionService vpnConnectionService, ILocationStorage locationStorage, ISettingsProvider settingsProvider)
        {
            this.navigationService = navigationService;
            this.vpnConnectionService = vpnConnectionService;
            this.locationStorage = locationStorage;
            this.settingsProvider = settingsProvider;
        }

        public ICommand ReconnectCommand
        {
            get
            {
                // A new command instance is created on each read of the property.
                return new DelegateCommand(ReconnectCommandExecuted);
            }
        }

        public ICommand DeclineReconnectCommand
        {
            get
            {
                return new DelegateCommand(DeclineReconnectCommandExecuted);
            }
        }

        public bool IsReconnectRequired
        {
            get => isReconnectRequired;
            set => SetProperty(ref isReconnectRequired, value);
        }

        public bool ReconnectionInProgress
        {
            get => reconnectionInProgress;
            set => SetProperty(ref reconnectionInProgress, value);
        }

        public bool IsReconnectDeclined
        {
            get => isReconnectDeclined;
            set
            {
                SetProperty(ref isReconnectDeclined, value);
            }
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Checked first so the decision uses the current connection state. While connected
            // with unsaved edits, ApplyChanges is skipped and the edits are not stored on leaving.
            CheckIsReconnectRequired();
            if (!IsReconnectRequired)
            {
                ApplyChanges();
            }

            vpnConnectionService.ConnectionStateChanged -= VpnConnectionService_ConnectionStateChanged;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each call adds one handler and OnNavigatedFrom removes one. Without a matching
            // OnNavigatedFrom, the handler runs once for each extra subscription.
            vpnConnectionService.ConnectionStateChanged += VpnConnectionService_ConnectionStateChanged;
        }

        protected abstract bool IsSelectionChanged();

        protected abstract void ApplyChanges();

        protected virtual void CheckIsReconnectRequired()
        {
            // For example, if the connection is CONNECTED and the protocol was edited, the result
            // is true and the decline is cleared. If it is disconnected, the result is false
            // whatever the edits are.
            IsReconnectRequired = vpnConnectionService.ConnectionState.Equals(VpnConnectionState.CONNECTED) && IsSelectionChanged();
            if (IsReconnectRequired)
            {
                IsReconnectDeclined = false;
            }
        }

        private void VpnConnectionService_ConnectionStateChanged(object sender, VpnConnectionStateChangedEventArgs e)
        {
            CheckIsReconnectRequired();
        }

        /// <summary>
        /// Declared async void, so every exception is caught inside the method.
        /// ReconnectionInProgress stays true for the whole sequence.
        /// </summary>
        private async void ReconnectCommandExecuted()
        {
            ReconnectionInProgress = true;

            try
            {
                // ApplyChanges runs on a thread-pool thread. After ConfigureAwait(false), the
                // navigation and property setters that follow may also run off the calling thread.
                await Task.Run(() => ApplyChanges()).ConfigureAwait(false);

                navigationService.NavigateMainRegion<HomeScreen>();

                // Read after ApplyChanges has stored the new values, so the reconnect uses the
                // protocol just saved.
                string accessToken = await settingsProvider.GetExistingAccessTokenAsync().ConfigureAwait(false);
                string carrierId = await settingsProvider.GetCarrierId().ConfigureAwait(false);
                await vpnConnectionService.ReconnectVpnAsync(accessToken, carrierId, locationStorage.SelectedLocation, settingsProvider.GetSelectedVpnProtocol()).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The connection state reported by the service stays as it is.
            }
            finally
            {
                // Cleared once the reconnect call returns or fails.
                ReconnectionInProgress = false;
            }
        }

        private void DeclineReconnectCommandExecuted()
        {
            IsReconnectDeclined = true;
        }
    }
}
