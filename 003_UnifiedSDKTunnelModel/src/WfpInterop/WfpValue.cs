/*
 * Factory for the values that WFP filters and conditions compare against. Each factory chooses the
 * data type tag and the storage form. Integers of 32 bits or fewer are embedded directly. 64-bit
 * integers, 16-byte arrays, blobs and address ranges go into pinned buffers held by
 * WfpIndirectValue. Indirect results own that memory, and it is released only when they are
 * disposed. GetValue fills a native FwpValue0 from any of these forms.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Core.Properties;

namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    internal abstract class WfpValue
    {
        /// <summary>
        /// One shared instance serves every empty value, since it holds no state.
        /// </summary>
        internal static readonly WfpValue Empty = new WfpEmptyValue();

        /// <summary>
        /// 64-bit values are pinned as 8 bytes in machine byte order, and the native value points
        /// to them.
        /// </summary>
        internal static WfpValue Create(ulong value)
        {
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpUint64, new PinnedHandle(BitConverter.GetBytes(value)));
        }

        internal static WfpValue Create(long value)
        {
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpInt64, new PinnedHandle(BitConverter.GetBytes(value)));
        }

        internal static WfpValue Create(uint value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(int value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(ushort value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(short value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(byte value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(sbyte value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue CreateByteBlob(FwpmBlobMemory memory)
        {
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpByteBlobType, memory);
        }

        /// <summary>
        /// Exactly 16 bytes are required, because the type has a fixed width.
        /// </summary>
        internal static WfpValue CreateByteArray16(byte[] value)
        {
            if (value.Length != 16)
                throw new ArgumentOutOfRangeException(nameof(value), value.Length, ErrorMessages.ArraySizeShouldBeExactly16bytes);

            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpByteArray16Type, new PinnedHandle(value));
        }

        /// <summary>
        /// IPv4 becomes a 32-bit integer. IPv6 becomes its 16 bytes in network order.
        /// </summary>
        internal static WfpValue Create(IPAddress address)
        {
            switch (address.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    return Create((uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(address.GetAddressBytes(), 0)));
                case AddressFamily.InterNetworkV6:
                    return CreateByteArray16(address.GetAddressBytes());
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Address family {0:G} is not supported.", address.AddressFamily));
            }
        }

        /// <summary>
        /// Builds an address-and-mask pair as two 32-bit integers in 8 bytes, address first.
        /// </summary>
        internal static WfpValue CreateIpRangeV4(IPAddress address, IPAddress mask)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentOutOfRangeException(nameof(address), address.AddressFamily, ErrorMessages.AddressFamilyMustBeInterNetwork);

            if (mask.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentOutOfRangeException(nameof(mask), mask.AddressFamily, ErrorMessages.AddressFamilyMustBeInterNetwork);

            byte[] maskData = new byte[8];
            byte[] addressBytes = address.GetAddressBytes().Reverse().ToArray();
            byte[] maskBytes = mask.GetAddressBytes().Reverse().ToArray();

            Buffer.BlockCopy(addressBytes, 0, maskData, 0, 4);
            Buffer.BlockCopy(maskBytes, 0, maskData, 4, 4);

            return new WfpIndirectValue(
                UnsafeNativeMethods.FwpDataType.FwpV4AddrMask,
                new PinnedHandle(maskData));
        }

        internal static WfpValue CreateIpRangeV4(IPAddress address, byte prefix)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentOutOfRangeException(nameof(address), address.AddressFamily, ErrorMessages.AddressFamilyMustBeInterNetwork);

            // Prefixes 0 through 32 are accepted. Larger values would make the shift count
            // negative.
            if (prefix > 32)
                throw new ArgumentOutOfRangeException(nameof(prefix), prefix, ErrorMessages.SubnetPrefixMustBeInRange32);

            byte[] maskData = new byte[8];
            byte[] addressBytes = address.GetAddressBytes().Reverse().ToArray();
            // The shift is done in long so that prefix 0 shifts by 32 and gives mask 0. For prefix
            // 24: 1L<<8 is 256, minus 1 is 255, and its complement is 0xFFFFFF00. The bytes land
            // in machine order, like the reversed mask in the other overload.
            byte[] maskBytes = BitConverter.GetBytes(~(uint)((1L << (32 - prefix)) - 1L));

            Buffer.BlockCopy(addressBytes, 0, maskData, 0, 4);
            Buffer.BlockCopy(maskBytes, 0, maskData, 4, 4);

            return new WfpIndirectValue(
                UnsafeNativeMethods.FwpDataType.FwpV4AddrMask,
                new PinnedHandle(maskData));
        }

        internal static WfpValue CreateIpRangeV6(IPAddress address, byte prefixLength)
        {
            if (address.AddressFamily != AddressFamily.InterNetworkV6)
                throw new ArgumentOutOfRangeException(nameof(address), address.AddressFamily, ErrorMessages.AddressFamilyMustBeInterNetworkV6);

            // Uses 17 bytes: the 16 address bytes in network order, followed by the prefix length
            // in the last byte.
            byte[] maskData = new byte[17];
            byte[] addressBytes = address.GetAddressBytes();

            Buffer.BlockCopy(addressBytes, 0, maskData, 0, 16);
            maskData[16] = prefixLength;

            return new WfpIndirectValue(
                UnsafeNativeMethods.FwpDataType.FwpV6AddrMask,
                new PinnedHandle(maskData));
        }

        /// <summary>
        /// Writes the type tag and the union field of the native value. For indirect values, that
        /// field points at memory owned by this object.
        /// </summary>
        internal abstract void GetValue(ref UnsafeNativeMethods.FwpValue0 value);
    }
}
