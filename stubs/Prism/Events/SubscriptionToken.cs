// Stand-in for Prism's Prism.Events.SubscriptionToken, written from the callers in 014: the handle
// of one subscription; disposing it unsubscribes.
namespace Prism.Events;

public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
{
    private readonly Guid token = Guid.NewGuid();
    private Action<SubscriptionToken>? unsubscribeAction;

    public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
    {
        this.unsubscribeAction = unsubscribeAction;
    }

    public bool Equals(SubscriptionToken? other) => other != null && token == other.token;

    public override bool Equals(object? obj) => obj is SubscriptionToken other && Equals(other);

    public override int GetHashCode() => token.GetHashCode();

    public void Dispose()
    {
        unsubscribeAction?.Invoke(this);
        unsubscribeAction = null;
    }
}
