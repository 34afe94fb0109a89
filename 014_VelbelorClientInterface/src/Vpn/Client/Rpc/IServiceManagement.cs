// Written for the callers in 014 (no file held it): queries to the VPN service.
using System.Threading.Tasks;
using Vpn.Common.Rpc.Queries;

namespace Vpn.Client.Rpc
{
    public interface IServiceManagement
    {
        Task<VpnProtocolOptionsResponse> RequestAsync(VpnProtocolOptionsQuery query);
    }
}
