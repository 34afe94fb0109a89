/*
 * Shared base for settings screens that must decide whether a change needs a live reconnect.
 * Subclasses report whether the user changed anything through IsSelectionChanged and persist it
 * through ApplyChanges. While the view is shown, connection-state changes re-evaluate
 * IsReconnectRequired. On leaving, changes are applied silently unless a reconnect is required. In
 * that case the user either accepts through ReconnectCommand, which applies and reconnects, or
 * declines through DeclineReconnectCommand.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Vpn.Client.Interface.Common;
using Velbelor.Client.Interface.Views;
using Foundation.Annotations;
using Foundation.Rpc.Client;
using ConnectionState = Vpn.Client.Services.Connection.ConnectionState;
using IReconnectService = Vpn.Client.Services.Connection.IReconnectService;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Tracking;

namespace Velbelor.Client.Interface.ViewModels
{
    internal abstract class SettingsViewModelBase : VelbelorViewModelBase
    {
        #region Fields

        private readonly IReconnectService _reconnectService;
        private bool _isReconnectRequired;
        /// <summary>
        /// Set only by DeclineReconnectCommand; nothing in this class resets it.
        /// </summary>
        private bool _isReconnectDeclined;

        #endregion

        #region C-tor

        protected SettingsViewModelBase(IReconnectService reconnectService)
        {
            _reconnectService = Check.NotNull(reconnectService, nameof(reconnectService));
        }

        #endregion

        #region Properties

        public bool IsReconnectRequired
        {
            get => _isReconnectRequired;
            set => SetProperty(ref _isReconnectRequired, value);
        }

        public bool IsReconnectDeclined
        {
            get => _isReconnectDeclined;
            set => SetProperty(ref _isReconnectDeclined, value);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of this property builds a new command instance. It navigates home first, then
        /// applies the changes, so the reconnect picks up the new settings.
        /// </summary>
        public ICommand ReconnectCommand => new DelegateCommand<UIEventDescription>(async description =>
        {
            NavigateTo<MainView>();
            ApplyChanges();
            await Reconnect(description);
        });

        public ICommand DeclineReconnectCommand => new DelegateCommand<UIEventDescription>(description =>
        {
            TrackUIClickEvent(description);
            IsReconnectDeclined = true;
        });

        #endregion

        #region Methods

        /// <summary>
        /// The subscription is removed again in OnNavigatedFrom, so it lives only while the view is
        /// active.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            ConnectionStateInfo.StateChanged += ConnectionState_OnChanged;
        }

        /// <summary>
        /// The reconnect check runs before deciding whether to apply. When a reconnect is required,
        /// the changes stay unapplied here and are left to ReconnectCommand.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            CheckIsReconnectRequired();

            if (!IsReconnectRequired)
                ApplyChanges();
            ConnectionStateInfo.StateChanged -= ConnectionState_OnChanged;
        }

        private void ConnectionState_OnChanged(object owner, EventArgs eventArgs)
        {
            CheckIsReconnectRequired();
        }

        /// <summary>
        /// Tracks the click even when the service reports it cannot reconnect. Only
        /// ServiceCommunicationException is turned into an error alert; any other exception
        /// propagates to the awaiting caller.
        /// </summary>
        protected async Task Reconnect(UIEventDescription description)
        {
            TrackUIClickEvent(description);

            if (_reconnectService.CanReconnect)
            {
                try
                {
                    await _reconnectService.ReconnectAsync();
                }
                catch (ServiceCommunicationException)
                {
                    AlertService.ShowError(LocalizedResources.Connection_CantConnect, "Connection failed");
                }
            }
        }

        /// <summary>
        /// A reconnect is needed only while connected and with a changed selection. For example,
        /// when disconnected this yields false whatever the user changed.
        /// </summary>
        protected virtual void CheckIsReconnectRequired()
        {
            IsReconnectRequired = (ConnectionStateInfo.State == ConnectionState.Connected) && IsSelectionChanged();
        }

        protected abstract bool IsSelectionChanged();

        protected abstract void ApplyChanges();

        #endregion
    }
}
