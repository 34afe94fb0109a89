// Written for the callers in 014 (no file held it): application events published through Prism's event aggregator.
using Prism.Events;
using Prism.Interactivity.InteractionRequest;

namespace Vpn.Client.Interface.Events
{
    /// <summary>A notice for the user (shown in the main screen's speech bubble).</summary>
    public sealed class NotificationMessageEvent : PubSubEvent<string>
    {
    }

    /// <summary>A balloon notification of the tray icon.</summary>
    public sealed class SystemNotificationEvent : PubSubEvent<Notification>
    {
    }

    public sealed class HideNotifyIconEvent : PubSubEvent
    {
    }

    public sealed class ApplicationExitEvent : PubSubEvent
    {
    }
}
