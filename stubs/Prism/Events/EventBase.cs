// Stand-in for Prism's Prism.Events.EventBase, PubSubEvent and PubSubEvent<TPayload>, written from
// the callers in 014: events that call every subscriber on publish, each on the thread its
// subscription asked for.
using System.Windows;

namespace Prism.Events;

/// <summary>
/// Copies the subscriber list under its lock before publishing, so handlers may subscribe or
/// unsubscribe meanwhile. Actions are held strongly until unsubscribed, whereas Prism by default
/// references subscribers weakly, and there are no filter or keep-alive overloads here.
/// </summary>
public abstract class EventBase
{
    private readonly List<(SubscriptionToken Token, Action<object?> Action, ThreadOption ThreadOption)> subscriptions = new();

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (subscriptions)
            subscriptions.RemoveAll(s => s.Token.Equals(token));
    }

    public bool Contains(SubscriptionToken token)
    {
        lock (subscriptions)
            return subscriptions.Any(s => s.Token.Equals(token));
    }

    protected SubscriptionToken InternalSubscribe(Action<object?> action, ThreadOption threadOption)
    {
        ArgumentNullException.ThrowIfNull(action);
        var token = new SubscriptionToken(Unsubscribe);
        lock (subscriptions)
            subscriptions.Add((token, action, threadOption));
        return token;
    }

    protected void InternalPublish(object? payload)
    {
        List<(SubscriptionToken Token, Action<object?> Action, ThreadOption ThreadOption)> current;
        lock (subscriptions)
            current = subscriptions.ToList();

        foreach (var subscription in current)
        {
            var action = subscription.Action;
            switch (subscription.ThreadOption)
            {
                case ThreadOption.UIThread:
                    var dispatcher = Application.Current?.Dispatcher;
                    if (dispatcher == null || dispatcher.CheckAccess())
                        action(payload);
                    else
                        dispatcher.BeginInvoke(action, payload);
                    break;
                case ThreadOption.BackgroundThread:
                    Task.Run(() => action(payload));
                    break;
                default:
                    action(payload);
                    break;
            }
        }
    }
}

public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

    public SubscriptionToken Subscribe(Action action, ThreadOption threadOption)
    {
        ArgumentNullException.ThrowIfNull(action);
        return InternalSubscribe(_ => action(), threadOption);
    }

    public void Publish() => InternalPublish(null);
}

public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
    {
        ArgumentNullException.ThrowIfNull(action);
        return InternalSubscribe(payload => action((TPayload)payload!), threadOption);
    }

    public void Publish(TPayload payload) => InternalPublish(payload);
}
