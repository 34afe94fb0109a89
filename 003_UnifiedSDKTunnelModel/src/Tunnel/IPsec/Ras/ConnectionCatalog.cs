/*
 * Lists the connections RAS currently reports and wraps them as Connection objects, either all of
 * them or the one whose handle matches a given handle. The native enumeration runs in a retry
 * loop: each attempt allocates a buffer of the current byte size, and after ERROR_BUFFER_TOO_SMALL
 * the next attempt uses the size RAS wrote back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras
{
    internal static class ConnectionCatalog
    {        
        internal static IReadOnlyCollection<RASCONN> GetActiveConnections()
        {
            var rasConnectionSize = Marshal.SizeOf<RASCONN>();
            // Starts with room for one RASCONN; lpiBuffer is a byte count held in an IntPtr, and
            // RasEnumConnections updates it through ref.
            var lpiBuffer = new IntPtr(rasConnectionSize);
            var numberOfConnectionsPtr = IntPtr.Zero;      
            do
            {
                var rasConnection = new RASCONN { size = rasConnectionSize };
                var ptrRasConnection = Marshal.AllocHGlobal(lpiBuffer);
                try
                {
                    Marshal.StructureToPtr(rasConnection, ptrRasConnection, true);
                    var result = NativeMethods.RasEnumConnections(ptrRasConnection, ref lpiBuffer, ref numberOfConnectionsPtr);
                    if (result == NativeMethods.ERROR_BUFFER_TOO_SMALL)
                    {
                        // continue runs the finally, which frees the buffer that was too small,
                        // and then goes to the while (true) test, so the next pass allocates the
                        // updated size.
                        continue;
                    }

                    RasErrorHelper.ThrowIfNotSuccess(result);

                    // The connection count comes back through numberOfConnectionsPtr; a count of
                    // zero yields an empty array.
                    var rasConnections = InteropHelpers.CreateArrayOfUnmanagedStructures<RASCONN>(ptrRasConnection,
                                                                                                  rasConnectionSize,
                                                                                                  numberOfConnectionsPtr.ToInt32());
                    return rasConnections;
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrRasConnection);
                }
            }
            while (true);
        }

        internal static IEnumerable<Connection> EnumerateActiveConnections()
        {
            var rasConnections = GetActiveConnections();
            // Connection objects are built only when the sequence is enumerated, but the native
            // snapshot has already been taken.
            var connections = rasConnections.Select(rasConnection => new Connection(rasConnection));
            return connections;
        }

        /// <summary>
        /// Matching uses ConnectionHandle equality on the raw handle value; the result is null when
        /// no active connection has that handle.
        /// </summary>
        internal static Connection TryFindConnection(ConnectionHandle handle)
        {
            return GetActiveConnections()
                    .Select(rasConnection => new Connection(rasConnection))
                    .FirstOrDefault(p => p.Handle == handle);
        }
    }
}
