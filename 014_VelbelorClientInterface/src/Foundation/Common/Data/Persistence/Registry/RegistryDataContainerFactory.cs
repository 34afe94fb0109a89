// Written for UpdateWallLaunchStrategy (no file held it): it takes a factory by constructor and calls
// no member of it.
namespace Foundation.Common.Data.Persistence.Registry
{
    public sealed class RegistryDataContainerFactory : IRegistryDataContainerFactory
    {
    }
}
