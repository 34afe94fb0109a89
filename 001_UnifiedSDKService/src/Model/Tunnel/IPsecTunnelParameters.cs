/*
 * Turns a VPN start request into IPsec tunnel parameters, adding the request's adapter name.
 */
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace UnifiedSDK.Service.Model.Tunnel;

internal class IPsecTunnelParameters(StartVpnRequest request) :
	TunnelParametersBase(request), IStartIPsecTunnelParameters
{
	public string AdapterName => Request.AdapterName;
}
