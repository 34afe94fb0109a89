/*
 * Resolves facts about a native interface index through the interop tables in UnsafeNativeMethods.
 * GetTheLowestInterfaceInStack walks the interface stack table downward from a given index. The
 * type and GUID lookups share a private linear search of the interface table and fall back to
 * Unknown or Guid.Empty when no row has the index. TryCreateFromGuid runs the reverse search, from
 * GUID to index.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class NetworkInterfaceIndexExtensions
    {
        internal static NetworkInterfaceIndex GetTheLowestInterfaceInStack(this NetworkInterfaceIndex index)
        {
            // The stack table is read once and turned into an array, because the loop below scans
            // it repeatedly.
            var rows = UnsafeNativeMethods.EnumIfStackTable().ToArray();
            var lower = index;
            bool found;

            do
            {
                found = false;
                foreach (var row in rows)
                {
                    // Rows with a zero lower index are skipped, so they never end the walk. When a
                    // layer has several lower layers, the first matching row in table order wins.
                    // Example: rows 5→3, 3→0 and 3→7 take 5 to 3, skip 3→0, take 3 to 7, and with
                    // no row for 7 the walk returns 7.
                    if (row.HigherLayerInterfaceIndex == (int)lower && row.LowerLayerInterfaceIndex != 0)
                    {
                        lower = (NetworkInterfaceIndex)row.LowerLayerInterfaceIndex;
                        found = true;
                        break;
                    }
                }
            } while (found);

            // The input index comes back unchanged when no row lists it as a higher layer.
            return lower;
        }

        internal static NetworkInterfaceType GetNetworkInterfaceType(this NetworkInterfaceIndex index)
        {
            if (!TryGetInterfaceRowByIndex(index, out UnsafeNativeMethods.MIB_IF_ROW2 interfaceRow))
            {
                return NetworkInterfaceType.Unknown;
            }

            return interfaceRow.Type;
        }

        internal static Guid GetNetworkInterfaceGuid(this NetworkInterfaceIndex index)
        {
            if (!TryGetInterfaceRowByIndex(index, out UnsafeNativeMethods.MIB_IF_ROW2 interfaceRow))
            {
                return Guid.Empty;
            }

            return interfaceRow.InterfaceGuid;
        }

        /// <summary>
        /// Each call enumerates the whole interface table. When no row matches, index is default
        /// and the method returns false.
        /// </summary>
        internal static bool TryCreateFromGuid(Guid interfaceGuid, out NetworkInterfaceIndex index)
        {
            var rows = UnsafeNativeMethods.EnumIfTable();

            foreach (var row in rows)
            {
                if (row.InterfaceGuid == interfaceGuid)
                {
                    index = (NetworkInterfaceIndex)row.InterfaceIndex;

                    return true;
                }
            }

            index = default;

            return false;
        }

        /// <summary>
        /// Linear scan comparing each row's InterfaceIndex with the integer value of index. The out
        /// row is default on failure, so callers must check the result before reading it.
        /// </summary>
        private static bool TryGetInterfaceRowByIndex(NetworkInterfaceIndex index, out UnsafeNativeMethods.MIB_IF_ROW2 interfaceRow)
        {
            var rows = UnsafeNativeMethods.EnumIfTable();

            foreach (var row in rows)
            {
                if (row.InterfaceIndex == (int)index)
                {
                    interfaceRow = row;

                    return true;
                }
            }

            interfaceRow = default;

            return false;
        }
    }
}
