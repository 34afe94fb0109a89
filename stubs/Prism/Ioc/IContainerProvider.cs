// Stand-in for Prism's Prism.Ioc.IContainerProvider and its Resolve<T> extension, written from the
// callers in 014 and 026 (views and services resolved from the application's container).
namespace Prism.Ioc;

public interface IContainerProvider
{
    object Resolve(Type type);

    /// <summary>The registration of type under name (views for navigation and dialogs are registered as object by name).</summary>
    object Resolve(Type type, string name);
}

public static class IContainerProviderExtensions
{
    public static T Resolve<T>(this IContainerProvider provider)
    {
        return (T)provider.Resolve(typeof(T));
    }
}
