/*
 * Lists the currently active RAS connections and wraps each one as a Connection. The list is taken
 * once per call, as a snapshot copied out of an unmanaged buffer.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
	internal sealed class ConnectionCatalog : IConnectionCatalog
	{
		public static IReadOnlyCollection<RASCONN> GetActiveConnections()
		{
			var rasConnectionSize = Marshal.SizeOf(typeof(RASCONN));
			// Starts with room for one RASCONN. On BufferTooSmall, RasEnumConnections writes the
			// required size into bufferSize, and the finally block frees the old buffer before the
			// loop allocates a larger one.
			var bufferSize = new System.IntPtr(rasConnectionSize);
			var connectionCount = System.IntPtr.Zero;

			while (true)
			{
				var rasConnection = new RASCONN
				{
					size = rasConnectionSize
				};

				var connectionArrayHandle = Marshal.AllocHGlobal(bufferSize);

				try
				{
					Marshal.StructureToPtr(rasConnection, connectionArrayHandle, true);
					var result = NativeMethods.RasEnumConnections(connectionArrayHandle, ref bufferSize, ref connectionCount);

					//Buffer too small: retry with the size reported back
					if (result == (int)ErrorCode.BufferTooSmall) continue;
					RasErrorHelper.ThrowIfNotSuccess(result);
					// The structures are copied out here, before the finally block frees the
					// buffer they live in.
					return InteropHelpers
					   .CreateArrayOfUnmanagedStructures<RASCONN>(
						   connectionArrayHandle,
						   rasConnectionSize,
						   connectionCount.ToInt32());
				}
				finally
				{
					Marshal.FreeHGlobal(connectionArrayHandle);
				}
			}
		}

		public IEnumerable<IConnection> EnumerateActiveConnections()
		{
			var connections = GetActiveConnections();
			// Select is lazy, so new Connection objects are created each time the result is
			// enumerated, all from the same snapshot.
			return System.Linq.Enumerable.Select(connections, rasConnection => new Connection(rasConnection));
		}
	}
}
