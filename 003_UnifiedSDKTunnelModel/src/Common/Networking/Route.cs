/*
 * One routing-table entry holding a destination network, next hop, interface index, metric and row
 * position. CompareTo orders entries so that the preferred route compares greatest.
 */
using System;
using System.Linq;
using System.Net;
using static UnifiedSDK.Tunnel.Model.Interop.UnsafeNativeMethods;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    internal sealed class Route : IComparable<Route>
    {
        internal Route(Int32 rowNumber, IPNetworkPrefix destination, IPAddress nextHop, Int32 interfaceIndex, UInt32 metric)
        {
            RowNumber = rowNumber;
            InterfaceIndex = interfaceIndex;
            Destination = destination;
            NextHop = nextHop;
            Metric = metric;
        }

        internal Int32 RowNumber { get; }

        internal Int32 InterfaceIndex { get; }

        internal IPNetworkPrefix Destination { get; }

        internal IPAddress NextHop { get; }

        internal UInt32 Metric { get; }

        /// <inheritdoc />
        public Int32 CompareTo(Route other)
        {
            if (other is null)
            {
                return 1;
            }

            // The longer prefix wins first. On a tie the lower metric compares greater (hence the
            // negation), then the lower row number. Example: a /24 beats a /0, and of two /0
            // routes with metrics 10 and 25, metric 10 ranks above. A null other sorts below any
            // route.
            var result = Destination.PrefixLength.CompareTo(other.Destination.PrefixLength);
            if (result == 0)
            {
                result = -Metric.CompareTo(other.Metric);
            }

            if (result == 0)
            {
                result = -RowNumber.CompareTo(other.RowNumber);
            }

            return result;
        }

        /// <summary>
        /// True when address falls inside Destination; an Invalid destination contains nothing.
        /// </summary>
        internal Boolean Reachable(IPAddress address) => Destination.Contains(address);
    }
}
