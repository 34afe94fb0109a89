/*
 * Base SafeHandle for RAS connection handles that never closes the native handle and compares
 * instances by their raw handle value. Zero and -1 count as invalid. Value equality lets a newly
 * built wrapper match one kept from an earlier enumeration.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop
{
    internal abstract class ConnectionHandle : SafeHandleZeroOrMinusOneIsInvalid, IEquatable<ConnectionHandle>
    {
        /// <summary>
        /// false: the handle is not owned, so disposal never runs a release.
        /// </summary>
        protected ConnectionHandle() : base(false)
        {
        }

        public static bool operator ==(ConnectionHandle objA, ConnectionHandle objB)
        {
            // Static object.Equals handles nulls: two nulls are equal, a single null is not, and
            // otherwise the virtual Equals runs.
            return Equals(objA, objB);
        }

        public static bool operator !=(ConnectionHandle objA, ConnectionHandle objB)
        {
            return !(objA == objB);
        }

        public override bool Equals(object obj)
        {
            if (obj is ConnectionHandle sObj)
            {
                return Equals(sObj);
            }

            return false;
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

            // Compares the raw pointer value, even after SetHandleAsInvalid, which leaves that
            // value in place.
            return this.handle == other.handle;
        }

        /// <summary>
        /// There is nothing to free here; ending a connection is left to RasHangUp.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return true;
        }
    }
}
