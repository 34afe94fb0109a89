/*
 * Turns a VPN start request into OpenVPN tunnel parameters, taking the certificate, user name and
 * password from the request's credentials.
 */
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace UnifiedSDK.Service.Model.Tunnel;

internal class OpenVpnTunnelParameters(StartVpnRequest request) : TunnelParametersBase(request), IStartOpenVpnTunnelParameters
{
	public string Certificate => Request.Credentials.Certificate;
	/// <summary>
	/// Fixed values: no executable path, and logging is always on.
	/// </summary>
	public string? ExecutablePath => null;
	public string UserName => Request.Credentials.UserName;
	public string Password => Request.Credentials.UserPassword;
	public bool EnableLogging => true;
}
