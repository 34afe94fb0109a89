/*
 * Exposes one native TCP connect request as event parameters that handlers can read and partly
 * rewrite. The local and remote endpoints are parsed from the raw address bytes only on first
 * access and then cached. RemoteEndPoint and FilteringFlags return a handler-supplied override
 * when one exists and otherwise the native values. RemoteEndPointSet and FilteringFlagsSet let the
 * completing code tell which of these fields a handler changed.
 */
using System.Net;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using NetworkAddressFamily = System.Net.Sockets.AddressFamily;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

internal sealed class NetFilterSdkTcpConnectionEventParameters :
ConnectionIdEventParameters,
ITcpConnectionEventParameters, IConnectionIdEventParameters
{
	private readonly Lazy<IPEndPoint> lazyLocalEndpoint;
	private readonly Lazy<IPEndPoint> lazyRemoteEndpoint;
	private IPEndPoint? newRemoteEndPoint;
	private FilteringFlags? newFilteringFlags;

	internal ulong Id { get; }


	internal NF_TCP_CONN_INFO ConnectionInfo { get; }


	public int ProcessId
	{
		get
		{
			return (int)ConnectionInfo.processId;
		}
	}

	public FilteringRuleDirection Direction
	{
		get
		{
			return (FilteringRuleDirection)ConnectionInfo.direction;
		}
	}

	public NetworkAddressFamily AddressFamily
	{
		get
		{
			return (NetworkAddressFamily)ConnectionInfo.ip_family;
		}
	}

	public IPEndPoint LocalEndPoint
	{
		get
		{
			return lazyLocalEndpoint.Value;
		}
	}

	public IPEndPoint RemoteEndPoint
	{
		get
		{
			return newRemoteEndPoint ?? lazyRemoteEndpoint.Value;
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
			// Assigning null through the RemoteEndPoint setter clears the override. RemoteEndPoint
			// then falls back to the parsed native address, and this property reports false.
			return !object.Equals((object?)newRemoteEndPoint, (object?)null);
		}
	}

	public FilteringFlags FilteringFlags
	{
		get
		{
			// With no override, the native filteringFlag is cast through int to FilteringFlags.
			return newFilteringFlags ?? ((FilteringFlags)(int)ConnectionInfo.filteringFlag);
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

	internal NetFilterSdkTcpConnectionEventParameters(ulong id, ref NF_TCP_CONN_INFO connectionInfo) : base(id)
	{
		Id = id;
		ConnectionInfo = connectionInfo;
		lazyLocalEndpoint = new Lazy<IPEndPoint>(() => IPEndPointExtensions.CreateFromBytes(ConnectionInfo.localAddress));
		lazyRemoteEndpoint = new Lazy<IPEndPoint>(() => IPEndPointExtensions.CreateFromBytes(ConnectionInfo.remoteAddress));
	}
}
