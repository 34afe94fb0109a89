// Written for the callers in 014 (no file held it): whether this is the first run of the application, or the first
// after an update.
namespace Vpn.Client.Services.FirstRun
{
    public interface IFirstRunService
    {
        bool FirstRun { get; }

        bool FirstRunAfterUpdate { get; }
    }
}
