/*
 * Converts IP addresses and CIDR prefix lengths to and from BigInteger so network arithmetic works
 * on plain integers. Address bytes are big-endian, while BigInteger byte arrays are little-endian
 * two's complement. The conversions therefore reverse bytes and add a zero sign byte to keep
 * values positive. Masks built from a prefix can be checked with IsNetmaskValid and printed with
 * ToBinaryString.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class IPAddressExtensions
    {
        // creates IPAddress (v4 or v6) from BigInteger
        internal static IPAddress ToIPAddress(this BigInteger ipaddress, AddressFamily family)
        {
            // Any family other than InterNetwork gets 16 bytes here; Resize rejects non-IP
            // families afterwards.
            int size = family == AddressFamily.InterNetwork ? 4 : 16;
            byte[] bytes = ipaddress.ToByteArray();

            byte[] data = new byte[size]; 
            // ToByteArray may add a sign byte: 0xC0A80001 yields 01 00 A8 C0 00. Only the low size
            // bytes are kept, and any higher bytes are dropped.
            int length = bytes.Length > size ? size : bytes.Length;
            Array.Copy(bytes, 0, data, 0, length);
            // Converts to network order: 01 00 A8 C0 becomes C0 A8 00 01, which is 192.168.0.1.
            Array.Reverse(data);
            // The data is already the right size, so Resize only checks the family and copies.
            return new IPAddress(data.Resize(family));
        }

        // creates BigInteger from ipaddress
        internal static BigInteger ToBigInteger(this IPAddress ipAddress)
        {
            byte[] bytes = ipAddress.GetAddressBytes();
            // Reversed to little-endian so the last address byte becomes the least significant.
            Array.Reverse(bytes);

            byte[] aux = new byte[bytes.Length + 1];
            Buffer.BlockCopy(bytes, 0, aux, 0, bytes.Length);
            return new BigInteger(aux);
        }

        // creates cidr network mask (in BigInteger format)
        internal static BigInteger ToBigInteger(this byte cidr, AddressFamily family)
        {
            // Prefix lengths are limited to 32 for IPv4 and 128 for IPv6. Other families fall
            // through to the NotSupportedException below.
            if ((family == AddressFamily.InterNetwork && cidr > 32) ||
                (family == AddressFamily.InterNetworkV6 && cidr > 128))
            {
                throw new ArgumentOutOfRangeException(nameof(cidr), cidr, "Invalid Network offset.");
            }

            switch (family)
            {
                case AddressFamily.InterNetwork:
                {
                    // Zero is handled apart because C# masks uint shift counts to 5 bits, so
                    // 0xffffffff << 32 would stay all ones. With cidr 24 the mask is 0xFFFFFF00.
                    uint mask = (cidr != 0) ? 0xffffffff << (32 - cidr) : 0;
                    return mask;
                }
                case AddressFamily.InterNetworkV6:
                {
                    // Starts from 128 one bits as a positive value.
                    BigInteger mask = CreateDefaultBiginteger();
                    // Shifting left pushes ones above bit 127, and those are cut off below. Prefix
                    // 0 gives zero.
                    byte[] bi = (cidr != 0 ? mask << (128 - cidr) : 0).ToByteArray();
                    // Sixteen mask bytes plus a zero 17th byte keep the result positive. With /64
                    // only the upper 64 of 128 bits are set.
                    byte[] v6tMask = new byte[17];
                    int length = bi.Length > 16 ? 16 : bi.Length;
                    Array.Copy(bi, 0, v6tMask, 0, length);
                    return new BigInteger(v6tMask);
                }
                default:
                    throw new NotSupportedException($"NetworkFamily {family} is not supported.");
            }
        }

        // converts BigInteger to a binary string
        internal static string ToBinaryString(this BigInteger bigint)
        {
            // The little-endian array is walked from its most significant byte. Only that first
            // byte is printed without padding; the rest get eight digits each.
            byte[] bytes = bigint.ToByteArray();
            int idx   = bytes.Length - 1;

            // Create a StringBuilder having appropriate capacity.
            var base2 = new System.Text.StringBuilder(bytes.Length * 8);

            // Convert first byte to binary.
            string binary = Convert.ToString(bytes[idx], 2);

            // Ensure leading zero exists if value is positive.
            if (binary[0] != '0' && bigint.Sign == 1)
            {
                // A positive value whose top printed digit is 1 gets a leading 0 so it doesn't
                // read as negative: 5 prints as "0101".
                base2.Append('0');
            }

            // Append binary string to StringBuilder.
            base2.Append(binary);

            // Convert remaining bytes adding leading zeros.
            for (idx--; idx >= 0; idx--)
            {
                // Each lower byte is padded to eight digits so inner zero bits are kept.
                base2.Append(Convert.ToString(bytes[idx], 2).PadLeft(8, '0'));
            }

            return base2.ToString();
        }

        // checks if netmask is valid
        internal static bool IsNetmaskValid(this BigInteger netmask, AddressFamily family)
        {
            switch (family)
            {
                case AddressFamily.InterNetwork:
                case AddressFamily.InterNetworkV6:
                {
                    // The mask width matches the family: 32 or 128 one bits.
                    BigInteger mask = family == AddressFamily.InterNetwork
                        ? 0xffffffff
                        : CreateDefaultBiginteger();

                    BigInteger wildcard = ~netmask & mask;
                    return (((wildcard + 1) & wildcard) == 0);
                }
                default:
                    throw new ArgumentException($"NetworkFamily {family} is not supported.", nameof(family));
            }
        }

        /// <summary>
        /// Every family other than InterNetwork is given 128.
        /// </summary>
        internal static int GetCidrNumber(this AddressFamily family)
        {
            return family == AddressFamily.InterNetwork
                       ? 32
                       : 128;
        }

        private static byte[] Resize(this byte[] bytes, AddressFamily family)
        {
            switch (family)
            {
                case AddressFamily.InterNetwork:
                case AddressFamily.InterNetworkV6:
                {
                    int size = family == AddressFamily.InterNetwork ? 4 : 16;
                    // Longer input is rejected; shorter input is zero-padded at the end, in the
                    // low-order address bytes.
                    if (bytes.Length > size)
                    {
                        throw new ArgumentException("Raw address has icorrect size " + bytes.Length +
                                                    " for NetworkFamily " + family, nameof(bytes));
                    }
                    
                    byte[] data = new byte[size];
                    Array.Copy(bytes, 0, data, 0, bytes.Length);
                    return data;
                }
                default:
                    throw new ArgumentException($"NetworkFamily {family} is not supported.", nameof(family));
            }
        }

        /// <summary>
        /// The trailing 0x00 is the sign byte, so sixteen 0xff bytes read as 2^128 − 1 rather than
        /// −1.
        /// </summary>
        private static BigInteger CreateDefaultBiginteger()
        {
            return new BigInteger(new byte[]
            {
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0xff, 
                0x00
            });
        }
    }
}
