/*
 * Describes one IP packet event: family, header size, compartment and interface indexes, a
 * read-only flag and the bytes. The values parallel NF_IP_PACKET_OPTIONS, and Action is the only
 * writable member.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IIPEventParameters
    {
        AddressFamily AddressFamily { get; }

        Int32 HeaderSize { get; }

        Int32 CompartmentId { get; }
        Int32 InterfaceIndex { get; }
        Int32 SubInterfaceIndex { get; }
        Boolean IsReadOnly { get; }

        IReadOnlyCollection<Byte> Data { get; }

        PacketAction Action { get; set; }
    }
}
