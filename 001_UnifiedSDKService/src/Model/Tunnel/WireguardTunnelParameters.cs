/*
 * Turns a VPN start request into WireGuard tunnel parameters; apart from the adapter name and
 * optional bridge nodes, each WireGuard-specific value is fixed, with null path and config members
 * and logging always on.
 */
using System;
using System.Collections.ObjectModel;

using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace UnifiedSDK.Service.Model.Tunnel;

internal class WireguardTunnelParameters : TunnelParametersBase, IStartWireguardTunnelParameters
{
	public WireguardTunnelParameters(StartVpnRequest request)
		: base(request)
	{
		// Bridge nodes are parsed only when the list is non-empty; a null or empty list leaves the
		// property null rather than an empty collection.
		if (Request.PersonalBridgeNodes is not null && Request.PersonalBridgeNodes.Count > 0)
		{
			PersonalBridgeNodes = Helpers.ParseAndValidateUris(Request.PersonalBridgeNodes, nameof(PersonalBridgeNodes));
		}
	}

	public string? ExecutablePath => null;
	public string? Config => null;
	public global::UnifiedSDK.Tunnel.Model.Tunnel.ServiceConfiguration? ServiceConfiguration => null;
	public string? ConfigFilePath => null;
	public bool EnableLogging => true;
	public ReadOnlyCollection<Uri>? PersonalBridgeNodes { get; }
	public string? AdapterName => Request.AdapterName;
}
