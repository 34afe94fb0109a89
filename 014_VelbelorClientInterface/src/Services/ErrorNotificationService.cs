/*
 * Turns connection and adapter failures into user-facing messages. Most methods publish a
 * localized string on the NotificationMessageEvent through the Prism event aggregator, leaving
 * display to whatever subscribes to it. The protocol settings error instead goes through the alert
 * service with an action button that navigates to the settings tab. The product instance only
 * supplies a display name for the missing-adapter text.
 */
using System.Globalization;
using Foundation.Annotations;
using Foundation.Sdk;
using Prism.Events;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Events;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Services.Dialogs;

namespace Velbelor.Client.Interface.Services
{
    public class ErrorNotificationService : Vpn.Client.Interface.Services.IErrorNotificationService
    {
        readonly IEventAggregator eventAggregator;
        readonly IProductInstance productInstance;
        readonly IAlertService alertService;
        readonly INavigationService navigationService;

        /// <summary>
        /// Each dependency is passed through Check.NotNull before it is stored, even those used by
        /// only one method.
        /// </summary>
        public ErrorNotificationService(IEventAggregator eventAggregator, IProductInstance productInstance, IAlertService alertService, INavigationService navigationService)
        {
            this.navigationService = Check.NotNull(navigationService, nameof(navigationService));
            this.alertService = Check.NotNull(alertService, nameof(alertService));
            this.eventAggregator = Check.NotNull(eventAggregator, nameof(eventAggregator));
            this.productInstance = Check.NotNull(productInstance, nameof(productInstance));
        }

        IEventAggregator EventAggregator { get => this.eventAggregator; }

        IProductInstance ProductInstance { get => this.productInstance; }

        IAlertService AlertService { get => this.alertService; }

        INavigationService NavigationService { get => this.navigationService; }

        public void ShowNoInternetConnectionError()
        {
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Connection_NoInternetConnection);
        }

        public void ShowAdapterBusyError()
        {
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Notification_AdapterIsBusy);
        }

        public void ShowAdapterDisabledError()
        {
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Notification_AdapterIsDisabled);
        }

        public void ShowAdapterRemovedError()
        {
            // The adapter-not-found resource is a format string; its placeholder receives the
            // product display name, formatted with the invariant culture rather than the user's.
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(string.Format(CultureInfo.InvariantCulture, LocalizedResources.Notification_AdapterNotFound, ProductInstance.DisplayName));
        }

        public void ShowHardwareDisabledError()
        {
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Notification_AdapterHardwareIsDisabled);
        }

        public void ShowAdapterError()
        {
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Notification_AdapterError);
        }

        public void ShowIpCollisionError()
        {
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Notification_IpCollision);
        }

        public void ShowLocationUnavailableError()
        {
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Notification_LocationUnavailable);
        }

        public void ShowProtocolSettingsError()
        {
            // The command body runs only when the user activates the alert's action, not when the
            // alert is shown; it opens the settings tab with an Initialization parameter set to
            // ErrorWorkaround for that view to read.
            var command = new Prism.Commands.DelegateCommand(() =>
            {
                NavigationService.NavigateTo<Velbelor.Client.Interface.Views.Settings.SettingsTabView>(new Prism.Regions.NavigationParameters
                {
                    { "Initialization", "ErrorWorkaround" }
                });
            });
            // Unlike the other methods, this shows an alert directly, passing the message, the
            // action button's label, the command and the literal Notification.
            AlertService.ShowErrorWithAction(LocalizedResources.Notification_ProtocolError, LocalizedResources.Notification_Settings, command, "Notification");
        }

        public void ShowCantConnect()
        {
            // Fully qualified, so the string comes from the Vpn.Client.Interface.Common resources
            // regardless of which LocalizedResources the unqualified name resolves to in this
            // namespace.
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(Vpn.Client.Interface.Common.LocalizedResources.Connection_CantConnect);
        }

        public void ShowTrafficExceeded()
        {
            EventAggregator.GetEvent<NotificationMessageEvent>().Publish(LocalizedResources.Notification_TrafficExceeded);
        }
    }
}
