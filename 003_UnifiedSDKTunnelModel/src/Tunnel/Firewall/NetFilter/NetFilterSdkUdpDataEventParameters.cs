/*
 * Holds one UDP datagram event, with its action defaulting to Post. Unlike the TCP data
 * parameters, the remote endpoint and payload are converted from native pointers in the
 * constructor, so both pointers must be valid at that moment.
 */
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

internal sealed class NetFilterSdkUdpDataEventParameters :
ConnectionIdEventParameters,
IUdpDataEventParameters
{
	public PacketAction Action { get; set; }

	public IPEndPoint RemoteEndPoint { get; }

	public ReadOnlyMemory<byte> Data { get; }

	public NetFilterSdkUdpDataEventParameters(ulong id, nint remoteAddress, nint buffer, int length)
		: base(id)
	{
		Action = PacketAction.Post;
		RemoteEndPoint = IPEndPointExtensions.CreateFromIntPtr(remoteAddress);
		Data = buffer.ToReadOnlyMemory(length);
	}
}
