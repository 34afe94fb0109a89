/*
 * Concrete connection handle: the parameterless form stays at zero, which counts as invalid, and
 * the other form stores a raw RAS handle.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop
{
    internal sealed class RasConnectionHandle : ConnectionHandle
    {
        public RasConnectionHandle()
        {
        }

        public RasConnectionHandle(IntPtr handle)
        {
            this.SetHandle(handle);
        }
    }
}
