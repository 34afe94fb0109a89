// Written for the callers in 014 (no file held it): a service that starts its work when the
// application starts.
namespace Vpn.Client.Infrastructure.Initialization
{
    public interface IInitializable
    {
        void Initialize();
    }
}
