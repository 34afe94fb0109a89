namespace Mystique.Vpn
{
	/// <summary>
	/// The state of the VPN connection, as the service reports it. Callers spell the connected
	/// state two ways (CONNECTED, Connected); both name the one value.
	/// </summary>
	public enum VpnConnectionState
	{
		Idle,
		Connecting,
		Connected,
		CONNECTED = Connected,
		Disconnected,
		Error
	}
}
