// Written for the callers in 014 (no file held it): the connection made when the application starts.
using System.Threading.Tasks;

namespace Vpn.Client.Services.ConnectOnAppLaunch
{
    public interface IConnectOnAppStartService
    {
        Task Connect();
    }
}
