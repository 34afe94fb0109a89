// Stand-in for Prism's Prism.Events.ThreadOption, written from the callers in 014: the thread a
// subscriber is called on.
namespace Prism.Events;

public enum ThreadOption
{
    /// <summary>On the thread that publishes.</summary>
    PublisherThread,

    /// <summary>On the WPF UI thread (the application's Dispatcher).</summary>
    UIThread,

    /// <summary>On a thread-pool thread.</summary>
    BackgroundThread,
}
