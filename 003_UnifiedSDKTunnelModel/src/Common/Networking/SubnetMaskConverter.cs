/*
 * Converts between a prefix length and a subnet mask, given as bytes or as an IPAddress, using 4
 * bytes for IPv4 and 16 for every other family.
 */
using System.Net;
using System.Net.Sockets;

namespace UnifiedSDK.Tunnel.Model.Common.Networking
{
    static class SubnetMaskConverter
    {
        internal static IPAddress GetSubnetIPAddressFromPrefixLength( AddressFamily addressFamily, byte prefixLength )
        {
            return new IPAddress( GetSubnetMaskBytes( addressFamily, prefixLength ) );
        }

        internal static byte[] GetSubnetMaskBytes( AddressFamily addressFamily, byte prefixLength )
        {
            var addressLength = addressFamily == AddressFamily.InterNetwork
                ? 4
                : 16;

            var output = new byte[ addressLength ];

            // Whole bytes are set to 255, then the leftover bits are shifted in from the top. For
            // IPv4 /20, fullBytes is 2 and partialBits is 4, so byte 2 goes 128, 192, 224, 240,
            // giving 255.255.240.0. A prefix longer than the array allows indexes past its end and
            // throws.
            var fullBytes = prefixLength / 8;
            var partialBits = prefixLength % 8;

            for ( var i = 0; i < fullBytes; i++ )
            {
                output[ i ] = 255;
            }

            for ( var i = 0; i < partialBits; i++ )
            {
                output[ fullBytes ] >>= 1;
                output[ fullBytes ] ^= 128;
            }

            return output;
        }

        internal static byte CountPrefixLength( byte[] bytes )
        {
            var prefixLength = 0;
            foreach ( var b in bytes )
            {
                for ( var value = b; value != 0; value >>= 1 )
                {
                    prefixLength += value & 1;
                }
            }

            return (byte) prefixLength;
        }
    }
}
