// Stand-in for Prism's Prism.Events.IEventAggregator and EventAggregator, written from the callers
// in 014: one instance of each event type, shared by its publishers and subscribers.
namespace Prism.Events;

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> events = new();

    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        lock (events)
        {
            if (!events.TryGetValue(typeof(TEventType), out var existing))
            {
                existing = new TEventType();
                events.Add(typeof(TEventType), existing);
            }

            return (TEventType)existing;
        }
    }
}
