/*
 * Wraps one native UDP connect request for handlers in the same way as the TCP connection
 * parameters. Endpoints are parsed lazily from the raw address bytes, and RemoteEndPoint and
 * FilteringFlags can be overridden, with RemoteEndPointSet and FilteringFlagsSet reporting whether
 * a handler did so. Through ProcessId, AddressFamily and LocalEndPoint it also serves as UDP
 * socket parameters.
 */
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

internal sealed class NetFilterSdkUdpConnectionEventParameters :
ConnectionIdEventParameters,
IUdpConnectionEventParameters,
IUdpSocketEventParameters,
IConnectionIdEventParameters
{
	private readonly Lazy<IPEndPoint> localEndPointLazy;
	private readonly Lazy<IPEndPoint> remoteEndPointLazy;
	private IPEndPoint? newRemoteEndPoint;
	private FilteringFlags? newFilteringFlags;

	internal ulong Id { get; }

	internal NF_UDP_CONN_REQUEST ConnectionRequestInfo { get; }


	public IPEndPoint RemoteEndPoint
	{
		get
		{
			// An override set by a handler wins. Otherwise the remote address is parsed once from
			// the native request's bytes and cached for later reads.
			return newRemoteEndPoint ?? remoteEndPointLazy.Value;
		}
		set
		{
			newRemoteEndPoint = value;
		}
	}

	internal bool RemoteEndPointSet
	{
		get
		{
			return !object.Equals((object?)newRemoteEndPoint, (object?)null);
		}
	}

	public FilteringFlags FilteringFlags
	{
		get
		{
			// With no override, the flags come straight from the native request's filteringFlag,
			// cast through int to FilteringFlags.
			return newFilteringFlags ?? ((FilteringFlags)(int)ConnectionRequestInfo.filteringFlag);
		}
		set
		{
			newFilteringFlags = value;
		}
	}

	internal bool FilteringFlagsSet
	{
		get
		{
			return newFilteringFlags.HasValue;
		}
	}

	public int ProcessId
	{
		get
		{
			return (int)ConnectionRequestInfo.processId;
		}
	}

	public AddressFamily AddressFamily
	{
		get
		{
			return (AddressFamily)ConnectionRequestInfo.ip_family;
		}
	}

	public IPEndPoint LocalEndPoint
	{
		get
		{
			return localEndPointLazy.Value;
		}
	}

	public NetFilterSdkUdpConnectionEventParameters(ulong id, ref NF_UDP_CONN_REQUEST connectionRequestInfo)
		: base(id)
	{
		Id = id;
		ConnectionRequestInfo = connectionRequestInfo;
		localEndPointLazy = new Lazy<IPEndPoint>(() => IPEndPointExtensions.CreateFromBytes(ConnectionRequestInfo.localAddress));
		remoteEndPointLazy = new Lazy<IPEndPoint>(() => IPEndPointExtensions.CreateFromBytes(ConnectionRequestInfo.remoteAddress));
	}
}
