/*
 * A `SafeNativeHandle` subclass; its `IntPtr` constructor takes ownership of a raw handle through
 * `SetHandle`.
 */
using System;
using NativeCommon;

namespace UnifiedSDK.Tunnel.Win.IPSec48
{
    internal sealed class RasHandle : SafeNativeHandle
    {
        public RasHandle()
        {
            Integrity.Guard.Check();
        }
        public RasHandle(IntPtr handle)
        {
            Integrity.Guard.Check();
            SetHandle(handle);
        }
    }
}
