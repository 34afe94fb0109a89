/*
 * Event arguments that hand subscribers the wrapped blocked-resource RPC event object itself, not
 * copies of its individual values.
 */
using System;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.Model.EventArgs
{
    public class HydraUnsafeBlockedResourceEventArgs : System.EventArgs
    {
        private readonly HydraUnsafeBlockedResource _blockedResource;

        public HydraUnsafeBlockedResourceEventArgs(HydraUnsafeBlockedResource blockedResource)
        {
            _blockedResource = blockedResource;
        }

        public HydraUnsafeBlockedResource BlockedResource => _blockedResource;
    }
}
