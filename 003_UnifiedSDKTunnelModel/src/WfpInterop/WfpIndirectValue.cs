/*
 * Holds a WFP value whose payload lives in separate memory, either a WFP blob or a pinned managed
 * buffer, and writes that memory's address into the native value. The object owns the memory, so
 * it must stay alive, and undisposed, for as long as the native value is in use.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    internal sealed class WfpIndirectValue : WfpValue, IDisposable
    {
        private readonly UnsafeNativeMethods.FwpDataType type;
        private readonly FwpmBlobMemory? handle;
        private readonly PinnedHandle? pointer;

        internal WfpIndirectValue(UnsafeNativeMethods.FwpDataType type, FwpmBlobMemory handle)
        {
            this.type = type;
            this.handle = handle;
        }

        internal WfpIndirectValue(UnsafeNativeMethods.FwpDataType type, PinnedHandle pointer)
        {
            this.type = type;
            this.pointer = pointer;
        }

        public void Dispose()
        {
            this.handle?.Dispose();
            this.pointer?.Dispose();
        }

        internal override void GetValue(ref UnsafeNativeMethods.FwpValue0 value)
        {
            value.type = this.type;
            // The blob wins when it is set. Otherwise the pinned buffer's address is used, since
            // each constructor sets exactly one of the two.
            value.any = this.handle?.Handle ?? this.pointer!.Handle;
        }
    }
}
