/*
 * Wraps one active RAS connection record as an object that reads its endpoints and traffic
 * counters and hangs it up through native RAS calls. Each native query follows one pattern:
 * allocate unmanaged memory of the structure's size, write a copy with its size field set, call
 * RAS, copy the result back, and free the memory in a finally block. The endpoint properties query
 * status anew on every read rather than caching it. HangUp polls the status query until RAS stops
 * reporting the connection, and only then marks the handle invalid.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras
{
    using RasEndPointType = Interop.RasBindings.Enums.RASTUNNELENDPOINTTYPE;

    internal sealed class Connection
    {
        /// <summary>
        /// HangUp treats this result as a connection that is already gone: the handle is marked
        /// invalid without polling or throwing.
        /// </summary>
        private const int ErrorInvalidHandle = 6;

        internal ConnectionHandle Handle { get; }

        internal string EntryName { get; }

        internal Guid CorrelationId { get; }

        internal Guid EntryId { get; }

        internal string DeviceName { get; }

        /// <summary>
        /// Each read makes a fresh RasGetConnectStatus call, so reading both endpoints costs two
        /// native calls, and either read can throw once the connection has ended.
        /// </summary>
        internal IPAddress LocalEndPoint => ConvertIPAddress(GetStatus(this.Handle).localEndPoint);

        internal IPAddress RemoteEndPoint => ConvertIPAddress(GetStatus(this.Handle).remoteEndPoint);

        public Connection(RASCONN rasConnection)
        {
            CorrelationId = rasConnection.correlationId;
            EntryId = rasConnection.entryId;
            DeviceName = rasConnection.deviceName;
            // The wrapper does not own the native handle (see ConnectionHandle), so dropping or
            // disposing it does not close the connection; HangUp is the way to end it.
            Handle = new RasConnectionHandle(rasConnection.handle);
            EntryName = rasConnection.entryName;
        }

        internal static async Task HangUp(ConnectionHandle handle)
        {
            var result = NativeMethods.RasHangUp(handle);

            switch (result)
            {
                case NativeMethods.SUCCESS:
                case NativeMethods.ERROR_NO_CONNECTION:
                    // Polls every 50 ms until the status query stops returning SUCCESS, so this
                    // waits as long as RAS still reports the connection.
                    while (IsConnectionActive(handle))
                    {
                        await Task.Delay(50).ConfigureAwait(false);
                    }

                    await Task.Delay(1000).ConfigureAwait(false);
                    // Marks the SafeHandle closed without calling ReleaseHandle; the raw value
                    // stays in place, so equality with other wrappers still compares that value.
                    handle.SetHandleAsInvalid();

                    break;

                case ErrorInvalidHandle:
                    handle.SetHandleAsInvalid();
                    break;

                default:
                    // Any other result becomes an exception built by RasErrorHelper, and the
                    // handle is left as it was.
                    throw RasErrorHelper.CreateRasException(result);
            }
        }

        private static RASCONNSTATUS GetStatus(ConnectionHandle handle)
        {
            var statusSize = Marshal.SizeOf<RASCONNSTATUS>();
            var status = Marshal.AllocHGlobal(statusSize);
            RASCONNSTATUS marshalledStatus;

            try
            {
                marshalledStatus = new RASCONNSTATUS
                {
                    size = statusSize,
                };

                Marshal.StructureToPtr(marshalledStatus, status, true);
                // The size field in the buffer must be set before this call, because RAS reads it
                // to know which structure layout the caller expects.
                RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasGetConnectStatus(handle, status));
                marshalledStatus = Marshal.PtrToStructure<RASCONNSTATUS>(status);
            }
            finally
            {
                Marshal.FreeHGlobal(status);
            }

            return marshalledStatus;
        }

        internal TrafficCounters GetConnectionStatistics()
        {
            var statusSize = Marshal.SizeOf<RAS_STATS>();
            var status = new RAS_STATS { size = statusSize };

            var statisticsPtr = Marshal.AllocHGlobal(statusSize);

            try
            {
                Marshal.StructureToPtr(status, statisticsPtr, true);
                RasErrorHelper.ThrowIfNotSuccess(
                    NativeMethods.RasGetConnectionStatistics(Handle, statisticsPtr)
                );
                status = Marshal.PtrToStructure<RAS_STATS>(statisticsPtr);

                return new TrafficCounters()
                {
                    Rx = status.bytesReceived,
                    Tx = status.bytesTransmitted,
                };
            }
            finally
            {
                Marshal.FreeHGlobal(statisticsPtr);
            }
        }

        private static IPAddress ConvertIPAddress(RASTUNNELENDPOINT rasEndpoint)
        {
            return rasEndpoint.type switch
            {
                RasEndPointType.IPv4 => new IPAddress(rasEndpoint.addr.Take(4).ToArray()),
                RasEndPointType.IPv6 => new IPAddress(rasEndpoint.addr),
                _ => throw new InvalidOperationException($"Unsupported endpoint type: {rasEndpoint.type}"),
            };
        }

        private static bool IsConnectionActive(ConnectionHandle handle)
        {
            var statusSize = Marshal.SizeOf<RASCONNSTATUS>();
            var status = Marshal.AllocHGlobal(statusSize);

            try
            {
                var marshalledStatus = new RASCONNSTATUS
                {
                    size = statusSize,
                };

                Marshal.StructureToPtr(marshalledStatus, status, true);

                // Unlike GetStatus, this does not throw: any result other than SUCCESS, including
                // an invalid handle, counts as not active, which is what lets HangUp's loop end.
                return (NativeMethods.RasGetConnectStatus(handle, status) == NativeMethods.SUCCESS);
            }
            finally
            {
                Marshal.FreeHGlobal(status);
            }
        }

        internal Task HangUp()
        {
            return HangUp(Handle);
        }
    }
}
