using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop
{
    /// <summary>
    /// Helper methods which simplify working with InterOp methods.
    /// </summary>
    internal static class InteropHelpers
    {
        /// <summary>
        /// Create and return an array of structures from the given pointer.
        /// For example CreateArrayOfUnmanagedStructures&lt;INPUT>(ptr, sizeof(INPUT), 5).
        /// </summary>
        /// <typeparam name="T">the type of structure</typeparam>
        /// <param name="ptr">A pointer to a memory address that contains all the consecutive structures</param>
        /// <param name="size">The size in bytes of each structure</param>
        /// <param name="count">The number of allocated structures in this area</param>
        /// <returns>An array of structures from the given pointer</returns>
        public static T[] CreateArrayOfUnmanagedStructures<T>(IntPtr ptr, int size, int count)
        {
            // Reads count structures placed back to back, each size bytes; with count 0 an empty
            // array is returned.
            T[] retVal = new T[count];
            for (int i = 0; i < count; i++)
            {
                // 64-bit arithmetic avoids overflow on large addresses; e.g. with size 1000 the
                // third item (i = 2) is at ptr + 2000.
                var newPtr = new IntPtr(ptr.ToInt64() + (i * size));
                retVal[i] = Marshal.PtrToStructure<T>(newPtr);
            }

            return retVal;
        }
    }
}
