/*
 * Helpers for native IP Helper results: they turn a SOCKADDR_INET union into an IPAddress
 * according to its family tag, and turn Win32 result codes into exceptions.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class NetworkExtension
    {
        /// <summary>
        /// These are the Windows AF_INET and AF_INET6 values, compared against si_family to choose
        /// which union view to read.
        /// </summary>
        private const ushort AFINET = 2;
        private const ushort AFINET6 = 23;

        // converts UnsafeNativeMethods.SOCKADDR_INET to IPAddress
        internal static IPAddress ToIpAddress(this UnsafeNativeMethods.SOCKADDR_INET addr)
        {
            switch (addr.si_family)
            {
                case AFINET:
                    return addr.Ipv4.sin_addr.ToIPAddress();
                case AFINET6:
                    return addr.Ipv6.sin6_addr.ToIPAddress();
            }
            // Any family other than those two is rejected.
            throw new ArgumentException("Unknown ADDRESS_FAMILY", nameof(addr));
        }

        // throws NetworkInformationException if resulting code is not success, object already exist, not found.
        internal static void ThrowIfError(this Win32Error resultCode)
        {
            // Success, already-exists and not-found all return normally. Any other code becomes a
            // NetworkInformationException carrying that code through the implicit int conversion.
            if (resultCode != Win32Error.ERROR_SUCCESS &&
                resultCode != Win32Error.ERROR_OBJECT_ALREADY_EXISTS &&
                resultCode != Win32Error.ERROR_NOT_FOUND)
            {
                throw new NetworkInformationException(resultCode);
            }
        }
    }
}
