/*
 * Carries the new state that VpnConnectionService raises with ConnectionStateChanged.
 */
namespace Mystique.Vpn.EventArgs
{
	public class VpnConnectionStateChangedEventArgs : System.EventArgs
	{
		public VpnConnectionStateChangedEventArgs(VpnConnectionState state)
		{
			State = state;
		}

		public VpnConnectionState State { get; }
	}
}
