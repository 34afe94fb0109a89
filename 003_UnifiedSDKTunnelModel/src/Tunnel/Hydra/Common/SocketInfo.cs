/*
 * Immutable description of one connection: local endpoint, remote endpoint and transport protocol.
 * Equality and hashing both cover all three values, so two instances built from equal endpoints
 * compare equal and hash alike, and the struct can serve as a dictionary or set key. Two
 * deconstruct overloads let callers unpack either the local side only or the full triple. ToString
 * renders the triple in a readable arrow form for logs.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Common
{
    /// <summary>Connection parameters</summary>
    public readonly struct SocketInfo : IEquatable<SocketInfo>
    {
        /// <summary>
        /// Wildcard endpoint: any IPv4 address, port 0. It is one shared instance and IPEndPoint is
        /// mutable, so callers must not change its address or port.
        /// </summary>
        internal static readonly IPEndPoint AnyEndPoint = new IPEndPoint(IPAddress.Any, 0);

        /// <summary>
        /// No argument is validated; null endpoints are stored as given, and the equality code
        /// below tolerates them.
        /// </summary>
        internal SocketInfo(IPEndPoint localAddress, IPEndPoint remoteAddress, ProtocolType protocolType)
        {
            LocalAddress = localAddress;
            RemoteAddress = remoteAddress;
            ProtocolType = protocolType;
        }

        public IPEndPoint LocalAddress { get; }

        public IPEndPoint RemoteAddress { get; }

        public ProtocolType ProtocolType { get; }

        /// <summary>
        /// The shorter overload leaves out the remote address for callers that only need the local
        /// side and the protocol.
        /// </summary>
        internal void Deconstruct(out IPEndPoint localAddress, out ProtocolType protocolType)
        {
            localAddress = LocalAddress;
            protocolType = ProtocolType;
        }

        internal void Deconstruct(out IPEndPoint localAddress, out IPEndPoint remoteAddress, out ProtocolType protocolType)
        {
            localAddress = LocalAddress;
            remoteAddress = RemoteAddress;
            protocolType = ProtocolType;
        }

        /// <summary>
        /// `in` passes the struct by reference, so comparing does not copy it.
        /// </summary>
        public static bool operator ==(in SocketInfo left, in SocketInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(in SocketInfo left, in SocketInfo right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// The three-variable pattern selects the three-out Deconstruct overload. object.Equals
        /// treats two nulls as equal and one null as unequal; otherwise IPEndPoint equality
        /// compares address and port.
        /// </summary>
        public bool Equals(SocketInfo other)
        {
            (IPEndPoint localAddress, IPEndPoint remoteAddress, ProtocolType protocolType) = other;

            return object.Equals(LocalAddress, localAddress) &&
                   object.Equals(RemoteAddress, remoteAddress) &&
                   ProtocolType == protocolType;
        }

        public override bool Equals(object obj)
        {
            return obj is SocketInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same three values that Equals compares, which keeps hashing consistent
            // with equality.
            return HashCode.Combine(LocalAddress, RemoteAddress, ProtocolType);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}://{1} --> {2}", ProtocolType, LocalAddress, RemoteAddress);
        }
    }
}
