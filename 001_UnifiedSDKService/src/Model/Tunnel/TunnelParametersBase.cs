using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Exceptions;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace UnifiedSDK.Service.Model.Tunnel;

internal abstract class TunnelParametersBase(StartVpnRequest request) : IStartTunnelParameters
{
	public Protocol Protocol => Request.Credentials.Protocol;
	public Credentials? Credentials => Request.Credentials;
	public bool EnableKillSwitch => Request.EnableKillSwitch;
	/// <summary>
	/// When the request leaves IP leak prevention unset, it defaults to on.
	/// </summary>
	public bool EnablePreventIpLeak => Request.EnablePreventIPLeak ?? true;

	/// <summary>
	/// Gets a value indicating whether can connect to local network using VPN
	/// </summary>
	public bool BlockLocalNetworks => Request.BlockLocalNetworks;

	/// <summary>
	/// Gets a value indicating whether Route Via VPN is enabled.
	/// </summary>
	public bool RouteViaVpnEnabled => Request.EnableRouteViaVpn ?? false;

	public string? AccessToken => Request.AccessToken;

	protected StartVpnRequest Request { get; } = request;

	/// <summary>
	/// Picks the parameter type from the credentials protocol; Unknown and any unlisted protocol
	/// throw TunnelException with InvalidVpnProtocol.
	/// </summary>
	public static IStartTunnelParameters Create(StartVpnRequest request)
	{
		switch (request.Credentials.Protocol)
		{
			case Protocol.HydraTcp:
				return new HydraTunnelParameters(request);
			case Protocol.Hydra:
				return new HydraTunnelParameters(request);
			case Protocol.OpenVpnUdp:
			case Protocol.OpenVpnTcp:
			case Protocol.OpenVpn:
				return new OpenVpnTunnelParameters(request);
			case Protocol.IPsec:
				return new IPsecTunnelParameters(request);

			case Protocol.Wireguard:
				return new WireguardTunnelParameters(request);

			case Protocol.Unknown:
				throw new TunnelException(OperationalError.InvalidVpnProtocol, "Unsupported protocol " + request.Credentials.Protocol, request.Credentials.Protocol);

			default:
				throw new TunnelException(OperationalError.InvalidVpnProtocol, "Unsupported protocol " + request.Credentials.Protocol, request.Credentials.Protocol);
		}
	}
}
