/*
 * Moves endpoints between IPEndPoint and raw socket-address bytes. The layout is a little-endian
 * 2-byte family, a 2-byte port in network order, then the IPv4 address at offset 4 or the IPv6
 * address at offset 8. Parsing accepts only InterNetwork and InterNetworkV6 and throws
 * NotSupportedException otherwise. IPv6 flow info and scope id are not read.
 */
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class IPEndPointExtensions
    {
        internal static byte[] ToBytes(this IPEndPoint endPoint)
        {
            return  endPoint.Serialize().ToBytes();
        }

        internal static byte[] ToBytes(this SocketAddress socketAddress)
        {
            // Copies every byte of the serialized address through the indexer, including the
            // family and port fields.
            var rawAddress = new byte[socketAddress.Size];

            for (int i = 0; i < rawAddress.Length; i++)
            {
                rawAddress[i] = socketAddress[i];
            }

            return rawAddress;
        }

        /// <summary>
        /// Creates 'IPEndpoint' from the given raw structure.
        /// </summary>
        /// <param name="bytes">Raw socket address bytes.</param>
        /// <returns>'IPEndpoint' with raw data being copied into.</returns>
        internal static IPEndPoint CreateFromBytes(byte[] bytes)
        {
            return CreateFromSpan(bytes.AsSpan());
        }

        /// <summary>
        /// Creates 'IPEndpoint' from the given raw structure.
        /// </summary>
        /// <param name="span">Raw socket address bytes.</param>
        /// <returns>'IPEndpoint' with raw data being copied into.</returns>
        internal static IPEndPoint CreateFromSpan(ReadOnlySpan<byte> span)
        {
            // The first two bytes select the family; on Windows, 2 is IPv4 and 23 is IPv6.
            var family = (AddressFamily)BinaryPrimitives.ReadUInt16LittleEndian(span);
            var portSpan = span.Slice(2, 2);
            // Read little-endian then swapped back, so on a little-endian host bytes 0x1F 0x90
            // give port 8080.
            var port = (ushort)IPAddress.NetworkToHostOrder(BinaryPrimitives.ReadInt16LittleEndian(portSpan));
            byte[] ipAddress;

            switch (family)
            {
                case AddressFamily.InterNetwork:
                    // IPv4 address bytes 4–7.
                    ipAddress = span.Slice(4, 4).ToArray();
                    break;
                case AddressFamily.InterNetworkV6:
                    // IPv6 address bytes 8–23, past the 4-byte flow info field at offset 4.
                    ipAddress = span.Slice(8, 16).ToArray();
                    break;
                default:
                    throw new NotSupportedException($"Unsupported IP address family '{family}'");
            }

            var addr = new IPAddress(ipAddress);

            return new IPEndPoint(addr, port);
        }

        internal static unsafe IPEndPoint CreateFromIntPtr(nint source)
        {
            // Always maps 28 bytes (sockaddr_in6 size), so the pointer must address that many
            // readable bytes even for IPv4.
            var span = new Span<byte>(source.ToPointer(), 28);
            var family = (AddressFamily)BinaryPrimitives.ReadUInt16LittleEndian(span);

            if (family == AddressFamily.InterNetwork)
            {
                // IPv4 is narrowed to the 16-byte sockaddr_in size before parsing.
                span = span.Slice(0, 16);
            }

            return CreateFromSpan(span);
        }
    }
}
