/*
 * Carries one TCP data chunk from the driver, with its action defaulting to Post. Data copies
 * length bytes out of the native buffer on first read and reuses that copy afterwards, so the
 * buffer must still be valid when Data is first read. Buffer and Length keep the raw pointer and
 * size for posting the data back.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

internal sealed class NetFilterSdkTcpDataEventParameters :
ConnectionIdEventParameters,
ITcpDataEventParameters, IConnectionIdEventParameters
{
	private readonly Lazy<ReadOnlyMemory<byte>> lazyData;

	internal nint Buffer { get; }

	internal int Length { get; }

	public ReadOnlyMemory<byte> Data
	{
		get
		{
			return lazyData.Value;
		}
	}

	public PacketAction Action { get; set; }

	public NetFilterSdkTcpDataEventParameters(ulong id, nint buffer, int length) : base(id)
	{
		Buffer = buffer;
		Length = length;
		Action = PacketAction.Post;
		lazyData = new Lazy<ReadOnlyMemory<byte>>(() =>
		{
			byte[] array = new byte[length];
			Marshal.Copy(buffer, array, 0, length);
			return new ReadOnlyMemory<byte>(array);
		});
	}
}
