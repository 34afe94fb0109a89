using System;
using System.Threading.Tasks;
using Mystique.Vpn.EventArgs;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;

namespace Mystique.Vpn
{
	public interface IVpnConnectionService
	{
		VpnConnectionState ConnectionState { get; }

		event EventHandler<VpnConnectionStateChangedEventArgs> ConnectionStateChanged;

		/// <summary>
		/// Stops the VPN and starts it again with the given user, location and protocol, and the
		/// split-tunnelling settings as they are now.
		/// </summary>
		Task ReconnectVpnAsync(string accessToken, string carrierId, VpnNode location, Protocol protocol);
	}
}
