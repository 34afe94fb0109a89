/*
 * Forwards native IP packet callbacks to the handler stored in m_pEventHandler, so that static
 * field must be set before any callback arrives.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

internal class NF_IPEventHandlerFwd
{
	internal static NF_IPEventHandler? m_pEventHandler;

	internal static void ipReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions)
	{
		m_pEventHandler.ipReceive(buf, len, ref ipOptions);
	}

	internal static void ipSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions)
	{
		m_pEventHandler.ipSend(buf, len, ref ipOptions);
	}
}
