/*
 * Writes the WFP empty type with a zero payload. WfpValue.Empty shares one instance.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    internal sealed class WfpEmptyValue : WfpValue
    {
        internal override void GetValue(ref UnsafeNativeMethods.FwpValue0 value)
        {
            value.type = UnsafeNativeMethods.FwpDataType.FwpEmpty;
            value.any = IntPtr.Zero;
        }
    }
}
