#if NET40 || NET45 || NETSTANDARD20
#else
#nullable enable
#endif


using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Responses;

using Newtonsoft.Json;

namespace Backend.UserApi.Mappers
{
    internal class NodesResponseMapper : ResponseMapper<NodesResponse>
    {
        private readonly Carrier _carrier;
        public NodesResponseMapper(Carrier carrier)
#if NET40 || NET45 || NETSTANDARD20
#else
#pragma warning disable CS8618
#endif
        {
            _carrier = carrier;
        }

        internal override NodesResponse FromResponse(string data)
        {
            NodesResponse response = base.FromResponse(data);
            foreach (VpnServerCountry country in response.VpnCountries)
            {
                response.VpnNodes.Add(country);
            }
            foreach (VpnPrivateGroup privateGroup in response.VpnPrivateGroups)
            {
                response.VpnNodes.Add(privateGroup);
            }
            foreach (var node in response.VpnNodes)
            {
                node.Carrier = _carrier;
            }
            return response;
        }
    }
}
