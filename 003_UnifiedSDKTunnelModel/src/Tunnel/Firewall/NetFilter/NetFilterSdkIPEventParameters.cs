/*
 * Exposes one captured IP packet to listeners. It keeps the native buffer pointer, the length and
 * the packet options, reads header fields from the options, and copies the payload bytes only when
 * Data is first read. Action starts as Post.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
  internal sealed class NetFilterSdkIPEventParameters : IIPEventParameters
  {
    /// <summary>
    /// The copy is made once, on first access. Later reads return the same array, holding whatever
    /// the buffer contained at that moment.
    /// </summary>
    private readonly Lazy<IReadOnlyCollection<byte>> lazyData;

    /// <summary>
    /// Action is initialised to Post, so a listener that does nothing lets the packet through.
    /// </summary>
    public NetFilterSdkIPEventParameters(IntPtr buffer, int length, ref NF_IP_PACKET_OPTIONS options) => (Buffer, Length, Options, lazyData, Action) =
      (buffer, length, options, new Lazy<IReadOnlyCollection<byte>>(() => { var data = new byte[length]; Marshal.Copy(buffer, data, 0, length); return data; }), PacketAction.Post);

    internal IntPtr Buffer { get; }

    internal int Length { get; }

    internal NF_IP_PACKET_OPTIONS Options { get; }

    public AddressFamily AddressFamily => (AddressFamily)Options.ip_family;

    public int HeaderSize => (int)Options.ipHeaderSize;

    public int CompartmentId => (int)Options.compartmentId;

    public int InterfaceIndex => (int)Options.interfaceIndex;

    public int SubInterfaceIndex => (int)Options.subInterfaceIndex;

    /// <summary>
    /// Only bit 0 of the options flags is tested.
    /// </summary>
    public bool IsReadOnly => (Options.flags & 1) == 1;

    public IReadOnlyCollection<byte> Data => lazyData.Value;

    public PacketAction Action { get; set; }
  }
}
