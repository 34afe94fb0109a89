// Written for the callers in 014 (no file held it): reconnects the VPN so that changed settings take effect.
using System.Threading.Tasks;

namespace Vpn.Client.Services.Connection
{
    public interface IReconnectService
    {
        bool CanReconnect { get; }

        Task ReconnectAsync();
    }
}
