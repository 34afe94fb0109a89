using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Core.Model
{
    [Serializable]
    public abstract class VpnNode
    {
        /// <summary>
        /// Internal constructor: only types in this assembly can derive from VpnNode.
        /// </summary>
        internal VpnNode()
        {
        }

        /// <summary>
        /// Defaults to false; OptimalLocationNode also returns false.
        /// </summary>
        public virtual bool IsAutomatic => false;
        /// <summary>
        /// Gets the server representation. This is the value returned by the get credentials method and sent to Unified Api (for server and proxy server description type requests). Also used by the service.
        /// </summary>
        public abstract string ServerRepresentation { get; }
    }
}
