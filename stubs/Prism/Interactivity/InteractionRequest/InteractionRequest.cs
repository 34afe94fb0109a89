// Stand-in for Prism's Prism.Interactivity.InteractionRequest (InteractionRequest<T>,
// IInteractionRequest, INotification, Notification), written from the callers in 014: a view model
// raises a request with its notification; the view that listens to Raised shows it.
namespace Prism.Interactivity.InteractionRequest;

public interface INotification
{
    string? Title { get; set; }

    object? Content { get; set; }
}

public class Notification : INotification
{
    public string? Title { get; set; }

    public object? Content { get; set; }
}

public class InteractionRequestedEventArgs : EventArgs
{
    public InteractionRequestedEventArgs(INotification context, Action callback)
    {
        Context = context;
        Callback = callback;
    }

    public INotification Context { get; }

    /// <summary>The view calls it once it is done with the notification.</summary>
    public Action Callback { get; }
}

public interface IInteractionRequest
{
    event EventHandler<InteractionRequestedEventArgs> Raised;
}

public class InteractionRequest<T> : IInteractionRequest where T : INotification
{
    public event EventHandler<InteractionRequestedEventArgs>? Raised;

    public void Raise(T context) => Raise(context, _ => { });

    public void Raise(T context, Action<T> callback)
    {
        Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback(context)));
    }
}
