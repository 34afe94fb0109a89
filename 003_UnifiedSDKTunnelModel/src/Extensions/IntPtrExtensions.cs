/*
 * Copies unmanaged bytes into newly allocated managed arrays, so the result stays valid after the
 * native memory is freed. A zero length returns an empty array without reading the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class IntPtrExtensions
    {
        internal static ReadOnlyMemory<byte> ToReadOnlyMemory(this nint dataPtr, int length)
        {
            byte[] data = new byte[length];

            if (length == 0)
            {
                return data;
            }

            // The full length must be readable at dataPtr; a negative length already throws when
            // the array is allocated.
            Marshal.Copy(dataPtr, data, 0, length);
        
            return new ReadOnlyMemory<byte>(data, 0, length);
        }
        
        internal static byte[] ToArray(this nint dataPtr, int length)
        {
            byte[] data = new byte[length];

            if (length == 0)
            {
                return data;
            }

            Marshal.Copy(dataPtr, data, 0, length);
        
            return data;
        }
    }        
}
