/*
 * Wraps an integer of 32 bits or fewer with its WFP data type tag, and stores it directly in the
 * native value's union field rather than behind a pointer. Because there is no unmanaged memory to
 * free, no disposal is needed.
 */
namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    internal sealed class WfpEmbeddedValue : WfpValue
    {
        private readonly UnsafeNativeMethods.FwpDataType type;
        /// <summary>
        /// The integer widened to a native-sized value. Signed inputs are sign-extended, so sbyte
        /// -1 is stored as -1.
        /// </summary>
        private readonly nint any;

        internal WfpEmbeddedValue(byte value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpUint8;
            this.any = value;
        }

        internal WfpEmbeddedValue(ushort value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpUint16;
            this.any = value;
        }

        internal WfpEmbeddedValue(int value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpInt32;
            this.any = value;
        }

        internal WfpEmbeddedValue(sbyte value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpInt8;
            this.any = value;
        }

        internal WfpEmbeddedValue(short value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpInt16;
            this.any = value;
        }

        /// <summary>
        /// The cast to int is needed because nint has no implicit conversion from uint. In an
        /// unchecked context, 4294967295 becomes -1 with the same low 32 bits.
        /// </summary>
        internal WfpEmbeddedValue(uint value)
        {
            this.type = UnsafeNativeMethods.FwpDataType.FwpUint32;
            this.any = (int)value;
        }

        internal override void GetValue(ref UnsafeNativeMethods.FwpValue0 value)
        {
            value.type = this.type;
            value.any = this.any;
        }
    }
}
