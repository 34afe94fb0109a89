/*
 * Wraps the native filtering API for the rest of the firewall. It loads and unloads the driver
 * through the loader, replaces filtering and binding rules, and hands TCP, UDP and IP data and
 * connect decisions back to the driver. The constructor builds both event handlers with a
 * reference back to this service, and they reach the loader only when Initialize loads it. Every
 * native call goes through NfInterop.NFCall, which turns a thrown exception or a non-zero status
 * into NetFilterSdkException.
 */
using System.Text;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

internal sealed class NetFilterSdkService
{
	private readonly NetFilterLoader loader;
	private readonly object bindingRulesLocker = new object();
	private readonly NetFilterSdkEventHandler eventHandler;
	private readonly NetFilterSdkIPEventHandler ipEventHandler;

	public bool IsLoaded => loader.IsLoaded;

	public NetFilterSdkService(IFilteringThreadEventsInternal filteringEventsMediator, ITcpEventsInternal tcpEventsMediator, IUdpEventsInternal udpEventsMediator, IIPEventsInternal ipEventsMediator, NetFilterLoader loader)
	{
		this.loader = loader;
		eventHandler = new NetFilterSdkEventHandler(this, filteringEventsMediator, tcpEventsMediator, udpEventsMediator);
		ipEventHandler = new NetFilterSdkIPEventHandler(this, ipEventsMediator);
	}

	public void Initialize()
	{
		// Load runs only when nothing is loaded yet, so a repeated Initialize keeps the existing
		// handlers. Disable likewise unloads only a loaded driver.
		if (!loader.IsLoaded)
		{
			loader.Load(eventHandler, ipEventHandler);
		}
	}

	public void Disable()
	{
		if (loader.IsLoaded)
		{
			loader.Unload();
		}
	}

	public void SetFilteringRules(NF_RULE_EX[] rules)
	{
		NfInterop.NFCall(() => NFAPI.nf_setRulesEx(rules));
	}

	public void DeleteFilteringRules()
	{
		NfInterop.NFCall(() => NFAPI.nf_deleteRules());
	}

	public void SetBindingRules(NF_BINDING_RULE[] rules)
	{
		// Existing binding rules are cleared first, so the array replaces the previous set instead
		// of adding to it. An empty array just clears them.
		DeleteBindingRules();
		// The lock keeps this add loop from interleaving with another caller's DeleteBindingRules
		// or SetBindingRules.
		lock (bindingRulesLocker)
		{
			foreach (NF_BINDING_RULE rule in rules)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append($"filteringFlag: {rule.filteringFlag}");
				stringBuilder.Append($"ip_family: {rule.ip_family}");
				stringBuilder.Append($"localPort: {rule.localPort}");
				stringBuilder.Append($"processName: {rule.processName}");
				stringBuilder.Append($"protocol: {rule.protocol}");
				stringBuilder.Append($"processId: {rule.processId}");
				stringBuilder.Append($"newLocalPort: {rule.newLocalPort}");
				stringBuilder.Append($"localIpAddress: {ipv4ToStr(rule.localIpAddress)}");
				stringBuilder.Append($"localIpAddressMask: {ipv4ToStr(rule.localIpAddressMask)}");
				stringBuilder.Append($"newLocalIpAddress: {ipv4ToStr(rule.newLocalIpAddress)}");
				// Each rule is traced field by field before it is added, and the fields are
				// appended with no separator between them.
				System.Diagnostics.Trace.WriteLine(stringBuilder.ToString());
				// If one add fails, NFCall throws. Rules later in the array are then not added,
				// while the ones already added stay in place.
				NfInterop.NFCall(() => NFAPI.nf_addBindingRule(rule, 0));
			}
		}
	}
	internal static string ipv4ToStr(byte[]? array)
	{

		StringBuilder stringBuilder = new StringBuilder();
		if (array == null)
		{
			return string.Empty;
		}
		foreach (byte b in array)
		{
			stringBuilder.Append(b);
			stringBuilder.Append('.');
		}

		return stringBuilder.ToString().Trim('.');
	}

	public void DeleteBindingRules()
	{
		lock (bindingRulesLocker)
		{
			NfInterop.NFCall(() => NFAPI.nf_deleteBindingRules());
		}
	}


	public void CompleteTcpConnectRequest(ulong id, NF_TCP_CONN_INFO connectionInfo)
	{
		// The lambda passes its captured copy of connectionInfo by reference, so any change the
		// native call makes to it is not seen by the caller. The same holds for the UDP and IP
		// post methods below.
		NfInterop.NFCall(() =>
		{ 
			return NFAPI.nf_completeTCPConnectRequest(id, ref connectionInfo);
		});
	}

	public void CompleteUdpConnectRequest(ulong id, NF_UDP_CONN_REQUEST connectionInfo)
	{
		NfInterop.NFCall(() => NFAPI.nf_completeUDPConnectRequest(id, ref connectionInfo));
	}

	public void TcpPostReceive(ulong id, nint buffer, int length)
	{
		NfInterop.NFCall(() => NFAPI.nf_tcpPostReceive(id, buffer, length));
	}

	public void TcpPostSend(ulong id, nint buffer, int length)
	{
		NfInterop.NFCall(() => NFAPI.nf_tcpPostSend(id, buffer, length));
	}

	public void UdpPostReceive(ulong id, nint remoteAddress, nint buffer, int length, nint options)
	{
		NfInterop.NFCall(() => NFAPI.nf_udpPostReceive(id, remoteAddress, buffer, length, options));
	}

	public void UdpPostSend(ulong id, nint remoteAddress, nint buffer, int length, nint options)
	{
		NfInterop.NFCall(() => NFAPI.nf_udpPostSend(id, remoteAddress, buffer, length, options));
	}

	public void IPPostReceive(nint buffer, int length, NF_IP_PACKET_OPTIONS options)
	{
		NfInterop.NFCall(() => NFAPI.nf_ipPostReceive(buffer, length, ref options));
	}

	public void IPPostSend(nint buffer, int length, NF_IP_PACKET_OPTIONS options)
	{
		NfInterop.NFCall(() => NFAPI.nf_ipPostSend(buffer, length, ref options));
	}
}
