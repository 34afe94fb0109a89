// Stand-in for the SafeLocalMemHandle wrapper over kernel32 LocalAlloc/LocalFree memory: releases
// its block with the process heap free (Marshal.FreeHGlobal is LocalFree on Windows).
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Tunnel.Model.Interop;

internal sealed class SafeLocalMemHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    internal SafeLocalMemHandle(IntPtr existingHandle, bool ownsHandle)
        : base(ownsHandle)
    {
        SetHandle(existingHandle);
    }

    protected override bool ReleaseHandle()
    {
        Marshal.FreeHGlobal(handle);
        return true;
    }
}
