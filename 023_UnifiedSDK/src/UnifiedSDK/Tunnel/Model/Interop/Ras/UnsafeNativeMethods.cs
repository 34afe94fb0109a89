/*
 * Holds RAS interop value types: a handle wrapper compared by its raw value, a pair of traffic
 * byte counters, and the event arguments reported when a dial completes. The handle wrapper never
 * owns or closes the native handle. DialCompletedEventArgs adds the handle, a timeout flag and a
 * connected flag to the standard async completion data.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Net.Sockets;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Tunnel.Model.Interop.Ras
{
        internal abstract class RasHandle : SafeHandleZeroOrMinusOneIsInvalid, IEquatable<RasHandle>
        {
            /// <summary>
            /// Passing false marks the handle as not owned, so disposing or finalizing the wrapper
            /// never calls ReleaseHandle and the native handle stays open.
            /// </summary>
            protected RasHandle() : base(false)
            {

            }

            public static bool operator ==(RasHandle lhs, RasHandle rhs) => Equals(lhs, rhs);
            public static bool operator !=(RasHandle lhs, RasHandle rhs) => !(lhs == rhs);

            public override bool Equals(object obj)
            {
                RasHandle castedObj = obj as RasHandle;
                return castedObj != null && Equals(castedObj);
            }

            /// <summary>
            /// Hashes the raw handle value so that it agrees with Equals, which compares that same
            /// value.
            /// </summary>
            public override int GetHashCode()
            {
                return handle.GetHashCode();
            }

            public bool Equals(RasHandle other)
            {
                if (other is null)
                {
                    return false;
                }
                if (ReferenceEquals(other, this))
                {
                    return true;
                }
                // Two distinct wrapper objects are equal when they hold the same native value,
                // whatever their concrete subclasses are.
                return handle == other.handle;
            }

            protected override bool ReleaseHandle()
            {
                return true;
            }
        }
    internal readonly struct RasTrafficStatistics
    {
        private readonly long bytesReceived;

        private readonly long bytesTransmitted;

        public RasTrafficStatistics(long bytesReceived, long bytesTransmitted)
        {
            this.bytesReceived = bytesReceived;
            this.bytesTransmitted = bytesTransmitted;
        }

        public long BytesReceived => bytesReceived;

        public long BytesTransmitted => bytesTransmitted;
    }

    internal sealed class DialCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly RasHandle handle;

        private readonly bool timedOut;

        private readonly bool connected;

        private readonly System.Threading.CancellationToken cancellationToken;

        public DialCompletedEventArgs(RasHandle handle, Exception error, bool cancelled, bool timedOut, bool connected, object token)
            : base(error, cancelled, token)
        {
            this.handle = handle;
            this.timedOut = timedOut;
            this.connected = connected;
            // The token is always None, because no constructor parameter supplies one.
            cancellationToken = System.Threading.CancellationToken.None;
        }

        public RasHandle Handle => handle;

        public bool TimedOut => timedOut;

        public bool Connected => connected;

        public System.Threading.CancellationToken CancellationToken => cancellationToken;
    }
}
