// Written for the callers in 014 (no file held it): events of the main window, and requests to it.
using Prism.Events;

namespace Vpn.Client.Interface.Events.MainWindow
{
    public sealed class ShowAndActivateMainWindowEvent : PubSubEvent
    {
    }

    public sealed class SwitchMainWindowVisibilityEvent : PubSubEvent
    {
    }

    public sealed class MainWindowLoadedEvent : PubSubEvent
    {
    }

    public sealed class MainWindowActivatedEvent : PubSubEvent
    {
    }

    public sealed class MainWindowClosedEvent : PubSubEvent
    {
    }
}
