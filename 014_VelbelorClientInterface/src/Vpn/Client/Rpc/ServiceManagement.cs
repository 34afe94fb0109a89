// Written for the callers in 014 (no file held it): the protocols to choose from: "auto" and the
// protocols UnifiedSDK.Service gets credentials for.
using System.Linq;
using System.Threading.Tasks;
using Vpn.Client.Services.Sdk;
using Vpn.Common.Rpc.Queries;

namespace Vpn.Client.Rpc
{
    public sealed class ServiceManagement : IServiceManagement
    {
        public Task<VpnProtocolOptionsResponse> RequestAsync(VpnProtocolOptionsQuery query) =>
            Task.FromResult(new VpnProtocolOptionsResponse
            {
                Protocols = new[] { "auto" }.Concat(VpnSession.ServiceProtocols.Select(protocol => protocol.ToString())).ToList(),
            });
    }
}
