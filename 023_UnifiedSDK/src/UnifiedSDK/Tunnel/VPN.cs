/*
 * Wraps native RAS remote-access connections. A provider lists the active connections by calling
 * RasEnumConnections and growing the buffer until it fits, and each entry becomes a handle object
 * that keeps its ids and device name and holds a native handle. The endpoint properties query the
 * connection status on every read and turn the masked address structure into an IPAddress.
 * Disconnecting hangs up, polls the status until it stops succeeding, pauses, and then marks the
 * handle invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnifiedSDK.Tunnel.Interop;

namespace UnifiedSDK.Tunnel
{
    internal sealed class VpnConnectionHandle : IVpnConnection
    {
        private const int ErrorInvalidHandle = 6;
        private const int ErrorNoConnection = 668;

        private readonly RasConnectionHandle handle;
        private readonly Guid correlationId;
        private readonly Guid entryId;
        private readonly string deviceName;

        public VpnConnectionHandle(RasConnection a)
        {
            this.correlationId = a.CorrelationId;
            this.entryId = a.EntryId;
            this.deviceName = a.DeviceName;
            this.handle = new SafeRasConnectionHandle(a.RasObject);
        }

        public RasConnectionHandle Handle { get { return this.handle; } }
        public Guid CorrelationId { get { return this.correlationId; } }
        public Guid EntryId { get { return this.entryId; } }
        public string DeviceName { get { return this.deviceName; } }

        /// <summary>
        /// Each read makes a fresh RasGetConnectStatus call, so it throws through RasError when the
        /// status call fails, for example after a disconnect.
        /// </summary>
        public IPAddress LocalEndPoint { get { return ParseMasked(GetConnectionStatus(this.Handle).localEndPoint); } }
        public IPAddress RemoteEndPoint { get { return ParseMasked(GetConnectionStatus(this.Handle).remoteEndPoint); } }

        public static async Task DisconnectAsync(RasConnectionHandle a)
        {
            int b = RasNativeMethods.RasHangUp(a);
            // A result of ErrorNoConnection counts as success and still waits for teardown.
            // ErrorInvalidHandle skips the wait and only invalidates the handle. Any other nonzero
            // code throws before the handle is touched.
            switch (b)
            {
                case 0:
                case ErrorNoConnection:
                    break;

                case ErrorInvalidHandle:
                    a.SetHandleAsInvalid();
                    return;

                default:
                    throw RasError.CreateException(b);
            }

            // Polls every 50 ms with no timeout, so this loop lasts for as long as the status
            // query keeps returning 0.
            while (VpnConnectionHandle.IsConnected(a))
            {
                await Task.Delay(50).ConfigureAwait(false);
            }

            await Task.Delay(1000).ConfigureAwait(false);

            // Runs only after the status query has failed and the one-second pause has passed, so
            // the handle is flagged invalid only once the connection no longer reports status.
            a.SetHandleAsInvalid();
        }

        public Task DisconnectAsync()
        {
            return DisconnectAsync(this.Handle);
        }

        public AuthenticationResult GetExtendedError()
        {
            int a = Marshal.SizeOf(typeof(RasDialExtensions));

            RasDialExtensions c = new RasDialExtensions
            {
                dwSize = a
            };

            IntPtr b = Marshal.AllocHGlobal(a);

            try
            {
                Marshal.StructureToPtr(c, b, true);
                RasError.ThrowIfFailed(RasNativeMethods.RasGetExtendedError(this.Handle, b));
                // Reads back the buffer the native call filled. The result is built from the
                // hwndParent and reserved fields of that structure.
                c = (RasDialExtensions)Marshal.PtrToStructure(b, typeof(RasDialExtensions));
                return new AuthenticationResult(c.hwndParent, c.reserved);
            }
            finally
            {
                Marshal.FreeHGlobal(b);
            }
        }

        private static RasConnectionStatus GetConnectionStatus(RasConnectionHandle a)
        {
            int b = Marshal.SizeOf(typeof(RasConnectionStatus));
            IntPtr c = Marshal.AllocHGlobal(b);
            RasConnectionStatus d;

            try
            {
                d = new RasConnectionStatus();
                d.dwSize = b;
                Marshal.StructureToPtr(d, c, true);
                RasError.ThrowIfFailed(RasNativeMethods.RasGetConnectStatus(a, c));
                d = (RasConnectionStatus)Marshal.PtrToStructure(c, typeof(RasConnectionStatus));
            }
            finally
            {
                Marshal.FreeHGlobal(c);
            }

            return d;
        }

        private static IPAddress ParseMasked(UtMaskedIPAddress a)
        {
            IPAddress b;

            switch (a.addressFamily)
            {
                case UtIPAddressFamily.Ver4:
                    // IPv4 uses only the first four bytes of the address array. For example, a
                    // 16-byte array starting 10,0,0,1 gives 10.0.0.1.
                    b = new IPAddress(a.address.Take(4).ToArray());
                    break;

                case UtIPAddressFamily.Ver6:
                    b = new IPAddress(a.address);
                    break;

                default:
                    throw new InvalidOperationException(String.Format(Strings.UnsupportedAddressFamily, a.addressFamily));
            }

            return b;
        }

        /// <summary>
        /// Unlike GetConnectionStatus, this never throws on a native failure. Any nonzero return
        /// counts as disconnected, which is what ends the polling loop in DisconnectAsync.
        /// </summary>
        private static bool IsConnected(RasConnectionHandle a)
        {
            int b = Marshal.SizeOf(typeof(RasConnectionStatus));
            IntPtr c = Marshal.AllocHGlobal(b);

            try
            {
                Marshal.StructureToPtr(new RasConnectionStatus
                {
                    dwSize = b
                }, c, true);

                return RasNativeMethods.RasGetConnectStatus(a, c) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(c);
            }
        }
    }

    internal sealed class VpnConnectionProvider : IVpnConnectionProvider
    {
        private const int ErrorBufferTooSmall = 603;

        public static IReadOnlyCollection<RasConnection> Enumerate()
        {
            // Here b is the buffer size in bytes and starts at one structure. The native call
            // rewrites it with the required size, and c receives the connection count.
            int a = Marshal.SizeOf(typeof(RasConnection));
            IntPtr b = new IntPtr(a);
            IntPtr c = IntPtr.Zero;
            IReadOnlyCollection<RasConnection> d;

            while (true)
            {
                RasConnection e = new RasConnection()
                {
                    dwSize = a
                };

                var f = Marshal.AllocHGlobal(b);

                try
                {
                    Marshal.StructureToPtr(e, f, true);
                    int g = RasNativeMethods.RasEnumConnections(f, ref b, ref c);
                    // The buffer is freed in finally and reallocated at the updated size in b. For
                    // example, with three connections the first call returns 603 and sets b to
                    // three structure sizes, and the second call succeeds with c = 3.
                    if (g == ErrorBufferTooSmall)
                    {
                        continue;
                    }

                    RasError.ThrowIfFailed(g);
                    // Copies c entries, each a bytes apart, out of the buffer before finally frees
                    // it.
                    d = MarshalHelper.PtrToStructureArray<RasConnection>(f, a, c.ToInt32());
                }
                finally
                {
                    Marshal.FreeHGlobal(f);
                }

                // This is reached only after a successful call, because continue skips it and any
                // failure throws out of the loop.
                break;
            }

            return d;
        }

        public IEnumerable<IVpnConnection> EnumerateConnections()
        {
            // Enumerate runs at once, but the handles are created lazily. Each pass over the
            // returned sequence builds new handle objects.
            return Enumerate().Select(a => new VpnConnectionHandle(a));
        }
    }
}
