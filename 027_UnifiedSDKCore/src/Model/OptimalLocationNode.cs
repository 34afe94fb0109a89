/*
 * A VpnNode variant that always reports itself as not automatic and gives an empty server
 * representation.
 */
using System;

namespace UnifiedSDK.Core.Model
{
    [Serializable()]
    public class OptimalLocationNode : VpnNode
    {
        public OptimalLocationNode()
        {
        }

        public override bool IsAutomatic => false;

        public override string ServerRepresentation => string.Empty;
    }
}
