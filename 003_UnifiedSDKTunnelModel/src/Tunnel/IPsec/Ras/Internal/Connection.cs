/*
 * Wraps one RAS connection taken from an enumerated RASCONN. Identity fields are copied once,
 * while endpoints and byte counters are fetched from RAS on each request through an unmanaged
 * buffer that is freed afterwards. The static HangUp asks RAS to end a connection, then polls
 * until RAS no longer reports a status for it before marking the handle invalid; Dialer uses it to
 * abort dials.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
	internal sealed class Connection : IConnection
	{
		public ConnectionHandle Handle { get; }

		public Guid CorrelationId { get; }

		public Guid EntryId { get; }

		public string DeviceName { get; }

		/// <summary>
		/// Each read makes a fresh RasGetConnectStatus call, so it throws a RasException once the
		/// connection is gone.
		/// </summary>
		public IPAddress LocalEndPoint => ConvertIPAddress(GetStatus(Handle).localEndPoint);

		public IPAddress RemoteEndPoint => ConvertIPAddress(GetStatus(Handle).remoteEndPoint);

		public Connection(RASCONN rasConnection)
		{
			CorrelationId = rasConnection.correlationId;
			EntryId = rasConnection.entryId;
			DeviceName = rasConnection.deviceName;
			Handle = new RasConnectionHandle(rasConnection.handle);
		}

		public static async Task HangUp(ConnectionHandle handle)
		{
			var hangUpResult = NativeMethods.RasHangUp(handle);
			// NoError and NoConnection both go on to the wait below. InvalidHandle only marks the
			// wrapper invalid and returns at once. Any other code throws a RasException.
			switch (hangUpResult)
			{
				case (int)ErrorCode.NoError:
				case (int)ErrorCode.NoConnection:
					break;
				case (int)ErrorCode.InvalidHandle:
					handle.SetHandleAsInvalid();
					return;
				default:
					throw RasErrorHelper.CreateRasException(hangUpResult);
			}

			// Polls every 50 ms until the status query fails, then waits a further 1000 ms before
			// invalidating the handle, so a successful hang-up takes at least about one second.
			while (
				IsConnectionActive(
					handle))
				await Task.Delay(50).ConfigureAwait(false);

			await Task.Delay(1000).ConfigureAwait(false);
			handle.SetHandleAsInvalid();
		}

		#region methods

		public ConnectionStatistics GetConnectionStatistics()
		{
			var size = Marshal.SizeOf(typeof(RAS_STATS));

			// The size field is set before copying into the buffer because RAS reads it to check
			// the structure layout; GetStatus and IsConnectionActive do the same.
			var rasStatistics = new RAS_STATS
			{
				size = size
			};

			var statisticsPointer = Marshal.AllocHGlobal(size);

			try
			{
				Marshal.StructureToPtr(rasStatistics, statisticsPointer, true);
				RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasGetConnectionStatistics(Handle, statisticsPointer));
				rasStatistics = (RAS_STATS)Marshal.PtrToStructure(statisticsPointer, typeof(RAS_STATS));
			}
			finally
			{
				Marshal.FreeHGlobal(statisticsPointer);
			}

			return new ConnectionStatistics(rasStatistics.bytesReceived, rasStatistics.bytesTransmitted);
		}
		#endregion methods

		public Task HangUp() => HangUp(Handle);

		private static RASCONNSTATUS GetStatus(ConnectionHandle handle)
		{
			var size = Marshal.SizeOf(typeof(RASCONNSTATUS));

			var statusReader = Marshal.AllocHGlobal(size);

			try
			{
				var status = new RASCONNSTATUS
				{
					size = size
				};

				Marshal.StructureToPtr(status, statusReader, true);
				RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasGetConnectStatus(handle, statusReader));
				status = (RASCONNSTATUS)Marshal.PtrToStructure(statusReader, typeof(RASCONNSTATUS));
				return status;
			}
			finally
			{
				Marshal.FreeHGlobal(statusReader);
			}
		}

		private static IPAddress ConvertIPAddress(RASTUNNELENDPOINT rasEndpoint)
		{
			switch (rasEndpoint.type)
			{
				case RASTUNNELENDPOINTTYPE.IPv4:
					// An IPv4 address uses only the first 4 bytes of the address array, while IPv6
					// uses the whole array; any other endpoint type throws
					// InvalidOperationException.
					return new IPAddress(rasEndpoint.addr.Take(4).ToArray());
				case RASTUNNELENDPOINTTYPE.IPv6:
					return new IPAddress(rasEndpoint.addr);
				default:
					throw new InvalidOperationException($"Unsupported endpoint type: {rasEndpoint.type}");
			}
		}

		private static bool IsConnectionActive(ConnectionHandle handle)
		{
			var size = Marshal.SizeOf(typeof(RASCONNSTATUS));
			var statusReader = Marshal.AllocHGlobal(size);

			try
			{
				var status = new RASCONNSTATUS
				{
					size = size
				};

				Marshal.StructureToPtr(status, statusReader, true);
				// Returns true only when the status call returns 0; any RAS error, including one
				// for an invalid handle, counts as inactive rather than throwing.
				return NativeMethods.RasGetConnectStatus(handle, statusReader) == 0;
			}
			finally
			{
				Marshal.FreeHGlobal(statusReader);
			}
		}
	}
}
