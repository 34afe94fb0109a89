/*
 * Abstract VPN target base; the internal constructor keeps subclasses in this assembly, and
 * IsAutomatic defaults to false.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable]
    public abstract class VpnNode
    {
        public abstract string ServerRepresentation { get; }

        internal VpnNode()
        {
        }

        public virtual bool IsAutomatic => false;
    }
}
