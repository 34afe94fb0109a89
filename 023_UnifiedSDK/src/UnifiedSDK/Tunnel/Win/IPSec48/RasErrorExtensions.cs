/*
 * Turns RAS result codes into exceptions. Zero means success and any other value becomes a
 * `RasException` carrying the code and a message. The message comes from `RasGetErrorString`, with
 * a formatted fallback when that lookup fails.
 */
using System;
using Pooling;
using RasInterop;

namespace UnifiedSDK.Tunnel.Win.IPSec48
{
    internal static class RasErrorExtensions
    {
        /// <summary>
        /// Lets callers chain a native call, as in `NativeMethods.X(...).ThrowIfFailed()`, so a
        /// nonzero code throws and execution stops there.
        /// </summary>
        public static void ThrowIfFailed(
            this int result)
        {
            if (result != 0)
            {
                throw CreateException(result);
            }
        }
        public static UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.RasException CreateException(
            int result)
        {
            return new UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.RasException(
                GetErrorMessage(result),
                result
            );
        }
        private static string GetErrorMessage(
            int result)
        {
            // Zero has no error text, so no native lookup is made.
            if (result == 0)
            {
                return string.Empty;
            }
            // The pooled 1024-character buffer is returned to the pool when the using block ends,
            // on every return path.
            using (PooledArray<char> buffer =
                   BufferPool.Rent<char>(
                       1024
                   )
            )
            {
                // If the text itself cannot be fetched, the message falls back to a
                // protected-table format string filled with the numeric code.
                if (NativeMethods.RasGetErrorString(
                        (uint)result,
                        (char[])buffer,
                        buffer.Length
                    ) != Win32Interop.Win32Error.Success)
                {
                    return string.Format(
                        ProtectedStrings.Table.Get(10358),
                        result
                    );
                }
                // The whole buffer becomes the string, and trailing NUL, CR and LF characters are
                // trimmed off.
                var message = new string((char[])buffer);
                return message.TrimEnd(new char[] { '\0', '\r', '\n' });
            }
        }
    }

}
