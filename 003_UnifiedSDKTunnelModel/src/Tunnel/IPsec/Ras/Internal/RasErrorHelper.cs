/*
 * Turns RAS status codes into RasException values: zero means success, and any other code is
 * thrown with the text RasGetErrorString gives for it, or with a generic message carrying the code
 * when that lookup fails.
 */
using RasBindings;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
    internal static class RasErrorHelper
    {
        public static void ThrowIfNotSuccess(this int errorCode)
        {
            if(errorCode != 0)
                throw CreateRasException(errorCode);
        }

        public static RasException CreateRasException(int rasErrorCode)
        {
            return new(GetRasErrorString(rasErrorCode), rasErrorCode);
        }
        
        private static string GetRasErrorString(int errorCode)
        {
            if (errorCode == 0)
            {
                return string.Empty;
            }
            // The text is read into a rented buffer of 1024 chars; TrimEnd removes trailing null
            // characters and line breaks, so the message ends at its last visible character.
            using var buffer = DisposableBuffer.Rent<char>(1024);
            var status = NativeMethods.RasGetErrorString((uint) errorCode, buffer, buffer.Length);
      
            
            if (status != Win32Error.ERROR_SUCCESS)
            {
                return $"Generic error. Code: {errorCode}";
            }

            var errorString = new string(buffer);
            return errorString.TrimEnd('\0', '\r', '\n');
        }
    }
}
