// Written for the callers in 014 (no file held it): UpdateWallLaunchStrategy takes one by
// constructor and calls no member of it.
namespace Foundation.Common.Data.Persistence.Registry
{
    public interface IRegistryDataContainerFactory
    {
    }
}
