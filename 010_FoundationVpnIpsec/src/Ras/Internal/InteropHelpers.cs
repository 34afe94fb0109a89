/*
 * Copies count consecutive unmanaged structures of size bytes each into a new managed array; a
 * count of zero gives an empty array.
 */
using System;
using System.Runtime.InteropServices;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    internal static class InteropHelpers
    {
        public static T[] CreateArrayOfUnmanagedStructures<T>(IntPtr ptr, int size, int count)
        {
            var result = new T[count];
            for (var i = 0; i < count; i++)
            {
                // Item i starts i × size bytes in, so with a size of 20, item 2 is read at ptr +
                // 40.
                var ptrCurrentItem = new IntPtr(ptr.ToInt64() + i * size);
                result[i] = (T) Marshal.PtrToStructure(ptrCurrentItem, typeof(T));
            }

            return result;
        }
    }
}
