/*
 * Describes a UDP socket from native connection info, giving only the process, address family and
 * local endpoint. Unlike the UDP connect parameters, it has no remote endpoint or flags to
 * override. The local endpoint is parsed from the address bytes on first access and then cached.
 */
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

internal sealed class NetFilterSdkUdpSocketEventParameters :
ConnectionIdEventParameters,  IUdpSocketEventParameters,
IConnectionIdEventParameters
{
	private readonly Lazy<IPEndPoint> localEndPointLazy;

	internal ulong Id { get; }

	internal NF_UDP_CONN_INFO ConnectionInfo { get; }

	public int ProcessId
	{
		get
		{
			return (int)ConnectionInfo.processId;
		}
	}

	public AddressFamily AddressFamily
	{
		get
		{
			return (AddressFamily)ConnectionInfo.ip_family;
		}
	}

	public IPEndPoint LocalEndPoint
	{
		get
		{
			return localEndPointLazy.Value;
		}
	}

	public NetFilterSdkUdpSocketEventParameters(ulong id, NF_UDP_CONN_INFO connectionInfo) : base(id)
	{
		Id = id;
		ConnectionInfo = connectionInfo;
		localEndPointLazy = new Lazy<IPEndPoint>(() => IPEndPointExtensions.CreateFromBytes(ConnectionInfo.localAddress));
	}
}
