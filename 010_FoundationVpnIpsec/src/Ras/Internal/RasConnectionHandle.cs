/*
 * Wraps a native RAS connection handle; one constructor leaves it unset, the other adopts an
 * existing value.
 */
using Microsoft.Win32.SafeHandles;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    internal sealed class RasConnectionHandle : ConnectionHandle
    {
        public RasConnectionHandle()
        {
        }

        public RasConnectionHandle(nint handle)
        {
            SetHandle(handle);
        }
    }
}
