/*
 * Copies `count` consecutive unmanaged structures into a managed array, reading each one at
 * `buffer + index * elementSize`.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Win.IPSec48
{
    internal static class NativeArray
    {
        public static T[] ReadArray<T>(
            IntPtr buffer,
            int elementSize,
            int count)
        {
            T[] items = new T[count];
            for (int index = 0; index < count; index++)
            {
                // Goes through `ToInt64` so 64-bit addresses are kept; for example, element 2 of
                // 100-byte structures starts at buffer + 200.
                IntPtr element = new IntPtr(buffer.ToInt64() + index * elementSize);
                items[index] = (T)Marshal.PtrToStructure(element, typeof(T));
            }
            return items;
        }
    }
}
