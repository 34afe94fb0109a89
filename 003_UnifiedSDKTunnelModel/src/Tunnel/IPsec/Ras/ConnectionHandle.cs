/*
 * Base wrapper for a RAS connection handle that compares by native handle value, so two wrappers
 * around the same handle are equal and hash alike. Passing false to the base constructor marks the
 * handle as not owned, so disposing a wrapper does not end the connection; hanging up goes through
 * Connection.HangUp.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
	internal abstract class ConnectionHandle : SafeHandleZeroOrMinusOneIsInvalid, IEquatable<ConnectionHandle>
	{
		protected ConnectionHandle()
			: base(false)
		{
		}

        protected override bool ReleaseHandle()
        {
            return true;
        }

        public static bool operator ==(ConnectionHandle objA, ConnectionHandle objB)
        {
            return Equals(objA, objB);
        }

		public static bool operator !=(ConnectionHandle objA, ConnectionHandle objB)
		{
			return !(objA == objB);
		}

		public override bool Equals(object obj)
		{
			return obj is ConnectionHandle handle && Equals(handle);
		}

		public override int GetHashCode()
		{
			return handle.GetHashCode();
		}

		public bool Equals(ConnectionHandle other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(other, this))
			{
				return true;
			}

			return handle == other.handle;
		}
	}
}
