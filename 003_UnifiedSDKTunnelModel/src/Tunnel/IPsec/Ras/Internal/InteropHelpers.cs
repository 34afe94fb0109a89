/*
 * Copies count structures stored back to back in unmanaged memory into a managed array, reading
 * element i at ptr plus i times size.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
    internal static class InteropHelpers
    {
        public static T[] CreateArrayOfUnmanagedStructures<T>(IntPtr ptr, int size, int count)
        {
            var arr = new T[count];
            for (var i = 0; i < count; ++i)
            {
                // Casting i to long before multiplying keeps the offset from overflowing int on
                // large buffers.
                var pos = new IntPtr(ptr.ToInt64() + ((long) i * size));
                arr[i] = (T) Marshal.PtrToStructure(pos, typeof(T));
            }

            return arr;
        }
    }
}
