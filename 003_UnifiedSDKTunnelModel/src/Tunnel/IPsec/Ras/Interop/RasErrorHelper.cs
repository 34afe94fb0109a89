/*
 * Turns nonzero RAS return codes into RasException objects whose message comes from
 * RasGetErrorString. ThrowIfNotSuccess is an int extension used on native call results.
 * CreateRasException serves callers that report the error instead of throwing it.
 */
using System;
using Win32 = UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop
{
    internal static class RasErrorHelper
    {
        public static void ThrowIfNotSuccess(this int errorCode)
        {
            if (errorCode != 0)
            {
                throw CreateRasException(errorCode);
            }
        }

        public static RasException CreateRasException(int rasErrorCode)
        {
            return new RasException(
                message: GetRasErrorString(rasErrorCode),
                errorCode: rasErrorCode
            );
        }

        /// <summary>
        /// Zero yields an empty string. If the text lookup itself fails, the result is a generic
        /// message containing the code.
        /// </summary>
        private static String GetRasErrorString(Int32 errorCode)
        {
            if (errorCode == 0)
            {
                return String.Empty;
            }

            using (DisposableBuffer<char> buffer = DisposableBuffer.Rent<char>(1024))
            {
                Win32.Win32Error result = NativeMethods.RasGetErrorString((UInt32)errorCode, buffer, buffer.Length);

                if (result != Win32.Win32Error.ERROR_SUCCESS)
                {
                    return $"Generic error. Code: {errorCode}";
                }

                // Counts characters up to the first NUL, or the whole 1024-character buffer if
                // none is found. Trailing CR and LF are then trimmed.
                int length = 0;

                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer.Buffer[i] == '\0')
                    {
                        break;
                    }

                    length++;
                }

                string str = new String(buffer, 0, length);
                return str.TrimEnd('\r', '\n');
            }
        }
    }
}
