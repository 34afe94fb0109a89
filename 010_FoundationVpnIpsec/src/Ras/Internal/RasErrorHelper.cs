/*
 * Turns RAS error codes into RasException, taking the message text from RasGetErrorString.
 */
using Foundation.Common;
using Foundation.Common.Extensions;
using Foundation.Common.Interop;
using RasBindings;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    internal static class RasErrorHelper
    {
        public static void ThrowIfNotSuccess(this int errorCode)
        {
            if (errorCode != RasErrors.SUCCESS)
                throw CreateRasException(errorCode);
        }

        public static RasException CreateRasException(int rasErrorCode) => new(GetErrorString(rasErrorCode), rasErrorCode);

        /// <summary>
        /// A success code yields an empty message; if the lookup itself fails, the text falls back
        /// to "Unknown RAS error" followed by the code.
        /// </summary>
        private static string GetErrorString(int errorCode)
        {
            if (errorCode == RasErrors.SUCCESS)
                return string.Empty;

            using var buffer = DisposableBuffer.Rent<char>(1024);
            var error = NativeMethods.RasGetErrorString((uint) errorCode, (char[]) buffer, buffer.Length);
            if (error != Win32Error.ERROR_SUCCESS)
                return $"Unknown RAS error {errorCode}";

            // The string is built from the whole buffer, so trailing null characters and line
            // breaks are trimmed off.
            var message = new string((char[]) buffer);
            return message.TrimEnd('\0', '\r', '\n');
        }
    }
}
