/*
 * Lists the addresses of an IPAddressNetwork by index. It splits the network into subnets at the
 * prefix length that GetCidrNumber returns for its address family, and takes each subnet's network
 * address. With FilterEnum.Usable, the first and last addresses are left out. Each GetEnumerator
 * call returns a separate struct enumerator, while the collection also keeps its own cursor
 * through MoveNext and Reset.
 */
using System.Collections;
using System.Net;
using System.Numerics;
using UnifiedSDK.Tunnel.Model.Common.Networking.IP;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Ip;

internal sealed class IPAddressCollection : IEnumerable<IPAddress>, IEnumerator<IPAddress>
{
    private readonly IPAddressNetwork ipAddressNetwork;
    private readonly FilterEnum filter;

    internal IPAddressCollection(IPAddressNetwork ipAddressNetwork, FilterEnum filter)
    {
        this.ipAddressNetwork = ipAddressNetwork;
        this.filter = filter;
        Reset();
    }

    object IEnumerator.Current => Current;

    public IPAddress Current => this[enumerator];
    private BigInteger enumerator;

    internal BigInteger Count
    {
        get
        {
            // For example, a Total of 256 with Usable gives 254, and a Total of 1 with Usable
            // gives -1, which the check below clamps to 0.
            var count = ipAddressNetwork.Total;
            if (filter == FilterEnum.Usable)
            {
                count -= 2;
            }

            if (count < 0)
            {
                count = 0;
            }

            return count;
        }
    }

    internal IPAddress this[BigInteger currentIndex]
    {
        get
        {
            // An index at or past Count throws before any subnetting work is done.
            if (currentIndex >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(currentIndex), currentIndex, "Offset points outside of collection.");
            }

            var cidr = (byte)ipAddressNetwork.AddressFamily.GetCidrNumber();
            // The subnet set is rebuilt on every indexer access and disposed when the getter
            // returns.
            using var children = ipAddressNetwork.Subnet(cidr);
            var index = currentIndex;
            if (filter == FilterEnum.Usable)
            {
                // The Usable filter skips the first address, so index 0 reads children[1].
                index += 1;
            }

            return children[index].NetworkIpAddress;
        }
    }

    public bool MoveNext()
    {
        enumerator++;
        return enumerator < Count;
    }

    public void Reset()
    {
        // The value -1 puts the cursor before the first element, so the first MoveNext lands on
        // index 0.
        enumerator = -1;
    }

    public void Dispose()
    {
    }

    IEnumerator<IPAddress> IEnumerable<IPAddress>.GetEnumerator()
    {
        return new Enumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new Enumerator(this);
    }

    /// <summary>
    /// Each enumerator keeps its own cursor, so separate loops over one collection do not share or
    /// disturb the collection's own position.
    /// </summary>
    private struct Enumerator : IEnumerator<IPAddress>
    {
        private readonly IPAddressCollection collection;
        private BigInteger enumerator;

        internal Enumerator(IPAddressCollection collection)
        {
            this.collection = collection;
            enumerator = -1;
        }

        readonly object IEnumerator.Current => Current;

        public readonly IPAddress Current => collection[enumerator];

        public readonly void Dispose()
        {
        }

        public bool MoveNext()
        {
            enumerator++;
            return enumerator < collection.Count;
        }

        public void Reset()
        {
            enumerator = -1;
        }
    }
}
