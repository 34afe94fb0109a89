/*
 * A ConnectionHandle that is either created empty or given an existing IntPtr through SetHandle.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
    internal sealed class RasConnectionHandle : ConnectionHandle
    {
        public RasConnectionHandle()
        {
        }
        
        public RasConnectionHandle(IntPtr handle) : base()
        {
            SetHandle(handle);
        }
    }
}
