using Foundation.Rpc;
using Foundation.Vpn;

using System.Runtime.Serialization;

namespace Vpn.Common.Rpc.Callbacks
{
    /// <summary>
    /// Sent to announce a change of virtual location.
    /// </summary>
    [DataContract]
    public sealed class VirtualLocationChangedCallback : Callback
    {
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        [DataMember]
        public VpnLocation VpnLocation { get; set; }
    }
}
