// Stand-in for Prism.Unity's UnityContainerExtension, written from the callers in 014 and 026:
// IContainerProvider over the application's Unity container.
using Prism.Ioc;
using Unity;

namespace Prism.Unity;

public class UnityContainerExtension : IContainerProvider
{
    public UnityContainerExtension(IUnityContainer container)
    {
        Instance = container ?? throw new ArgumentNullException(nameof(container));
    }

    public IUnityContainer Instance { get; }

    public object Resolve(Type type) => Instance.Resolve(type);

    public object Resolve(Type type, string name) => Instance.Resolve(type, name);
}
