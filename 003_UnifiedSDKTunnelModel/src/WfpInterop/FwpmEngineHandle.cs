/*
 * Wraps a WFP engine session handle in a SafeHandle that treats 0 and -1 as invalid. Release
 * closes the engine with FwpmEngineClose0 and reports success only when that call returns
 * ERROR_SUCCESS.
 */
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

[SecurityCritical]
internal sealed class FwpmEngineHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    internal FwpmEngineHandle()
        : base(ownsHandle: true)
    {
    }

    [SecurityCritical]
    protected override bool ReleaseHandle()
    {
        return UnsafeNativeMethods.FwpmEngineClose0(this.handle) == Win32Error.ERROR_SUCCESS;
    }
}
