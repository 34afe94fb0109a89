/*
 * Drives the tray icon. It switches the icon key between connected and disconnected as the
 * connection state changes, and hides the menu icon while the privacy policy screen is active. It
 * also turns tray clicks and menu picks into aggregator events for the main window, settings and
 * exit. The constructor only stores the container, so InitializeTray must run next: it resolves
 * the tracker, navigation and state services and hooks their events plus two aggregator events,
 * whose handlers run on the UI thread. Dispose releases the subscriptions kept in
 * linkedDisposable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

using NLog;

using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;

using Foundation.Annotations;
using Foundation.Common;
using Foundation.Tracking;

using Vpn.Client.Infrastructure;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Events.MainWindow;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.PrivacyPolicyUpdate;

using Velbelor.Client.Interface.Views.Settings;

namespace Velbelor.Client.Interface.ViewModels
{
    public sealed class NotifyIconViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Values assigned to NotifyIconSource; the constructor starts with the disconnected one
        /// until a connection state change arrives.
        /// </summary>
        private const string DisconnectedIconSource = "TrayIconDisconnected";

        private const string ConnectedIconSource = "TrayIconConnected";

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds undo handles for the subscriptions made in InitializeTray, so Dispose can detach
        /// them in one pass.
        /// </summary>
        private readonly List<IDisposable> linkedDisposable = new List<IDisposable>();

        private string iconSource;

        private ICommand exitCommand;

        private Visibility iconVisibility;

        private ICommand showSettingsCommand;

        private ICommand trayIconClickCommand;

        private InteractionRequest<Notification> showBalloonInteractionRequest;

        private IPrivacyPolicyUpdateService privacyPolicyUpdateService;

        private Visibility showMenuIcon;

        private readonly IContainerProvider ContainerProvider;

        /// <summary>
        /// Null until InitializeTray resolves it, which is why TrackUIClickEvent calls it with a
        /// null-conditional.
        /// </summary>
        private IMetaEventTracker EventTracker { get; set; }

        private INavigationService NavigationService { get; set; }

        public IInteractionRequest ShowBalloonInteractionRequest
        {
            get
            {
                // Created on first read and then reused, so the view binding and
                // OnSystemNotification share one request; the cast in OnSystemNotification depends
                // on it being an InteractionRequest<Notification>.
                return showBalloonInteractionRequest ?? (showBalloonInteractionRequest = new InteractionRequest<Notification>());
            }
        }

        public ICommand ExitCommand
        {
            // Each command is built once on first read; its UIEventDescription parameter is used
            // only for click tracking.
            get { return exitCommand ?? (exitCommand = new DelegateCommand<UIEventDescription>(Exit)); }
        }

        public ICommand ShowSettingsCommand
        {
            get { return showSettingsCommand ?? (showSettingsCommand = new DelegateCommand<UIEventDescription>(ShowSettingsExecute)); }
        }

        public ICommand TrayIconClickCommand
        {
            get
            {
                return trayIconClickCommand ?? (trayIconClickCommand = new DelegateCommand(TrayIconClickExecute));
            }
        }

        public string NotifyIconSource
        {
            get { return iconSource; }
            set { SetProperty(ref iconSource, value); }
        }

        public Visibility IconVisibility
        {
            get { return iconVisibility; }
            set { SetProperty(ref iconVisibility, value); }
        }

        public Visibility ShowMenuIcon
        {
            get { return showMenuIcon; }
            set { SetProperty(ref showMenuIcon, value); }
        }

        public NotifyIconViewModel(IContainerProvider containerProvider)
        {
            NotifyIconSource = DisconnectedIconSource;
            ContainerProvider = Check.NotNull(containerProvider, nameof(containerProvider));
        }

        private void PrivacyPolicyUpdateService_PrivacyPolicyScreenStateChanged(object sender, EventArgs e)
        {
            // Collapsed while the privacy policy screen is active, Visible otherwise.
            ShowMenuIcon = privacyPolicyUpdateService.IsPrivacyPolicyScreenActive ? Visibility.Collapsed : Visibility.Visible;
        }
        public void InitializeTray()
        {
            EventTracker = ContainerProvider.Resolve<IMetaEventTracker>();
            // ShowSettingsExecute uses NavigationService without a null check, so InitializeTray
            // must have run before settings can be opened from the tray.
            NavigationService = ContainerProvider.Resolve<INavigationService>();

            var connectionStateProvider = ContainerProvider.Resolve<IConnectionStateInfo>();
            connectionStateProvider.StateChanged += ConnectionStateProvider_StateChanged;
            privacyPolicyUpdateService = ContainerProvider.Resolve<IPrivacyPolicyUpdateService>();
            privacyPolicyUpdateService.PrivacyPolicyScreenStateChanged += PrivacyPolicyUpdateService_PrivacyPolicyScreenStateChanged;
            // Dispose removes the handler through this closure over the resolved provider.
            linkedDisposable.Add(Disposable.Create(() => connectionStateProvider.StateChanged -= ConnectionStateProvider_StateChanged));

            // ThreadOption.UIThread runs these handlers on the UI thread, so they can change bound
            // properties and raise the balloon from whatever thread publishes the event.
            linkedDisposable.Add(EventAggregator.GetEvent<HideNotifyIconEvent>().Subscribe(HideTray, ThreadOption.UIThread));
            linkedDisposable.Add(EventAggregator.GetEvent<SystemNotificationEvent>().Subscribe(OnSystemNotification, ThreadOption.UIThread));
        }

        public void Dispose()
        {
            linkedDisposable.ForEach(disposable => disposable.Dispose());
        }

        private void OnSystemNotification(Notification notification)
        {
            ((InteractionRequest<Notification>)ShowBalloonInteractionRequest).Raise(notification);
        }

        private void ConnectionStateProvider_StateChanged(object sender, ValueEventArgs<ConnectionState> e)
        {
            // Any value other than Connected shows the disconnected icon.
            NotifyIconSource = e.Value == ConnectionState.Connected ? ConnectedIconSource : DisconnectedIconSource;
        }

        private void Exit(UIEventDescription description)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0} 'Exit' clicked", "Tray");
            TrackUIClickEvent(description);
            // Exit is only requested here; shutdown is left to subscribers of
            // ApplicationExitEvent.
            EventAggregator.GetEvent<ApplicationExitEvent>().Publish();
        }

        private void ShowSettingsExecute(UIEventDescription description)
        {
            TrackUIClickEvent(description);

            // The settings tab is selected before the window is shown and activated, so the window
            // opens already on settings.
            NavigationService.NavigateTo<SettingsTabView>("");

            EventAggregator.GetEvent<ShowAndActivateMainWindowEvent>().Publish();
        }

        private void TrayIconClickExecute()
        {
            // The tray only signals the click; showing or hiding the window is left to subscribers
            // of this event.
            EventAggregator.GetEvent<SwitchMainWindowVisibilityEvent>().Publish();
        }

        private void HideTray()
        {
            // iconVisibility starts at the enum default, Visible, and this is the only place in
            // the class that changes it.
            IconVisibility = Visibility.Collapsed;
        }

        private void TrackUIClickEvent(UIEventDescription description)
        {
            // Clicks without a description are not tracked; with one, the event is dropped if
            // EventTracker is still null.
            if (description != null)
            {
                var trackEvent = description.CreateUIClickEvent();
                EventTracker?.Track(trackEvent);
            }
        }
    }
}
