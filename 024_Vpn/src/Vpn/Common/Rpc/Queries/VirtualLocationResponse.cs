/*
 * Serializable response carrying a sequence of SDKVpnLocation entries, with KnownType naming that
 * concrete type for the serializer.
 */
using Foundation.Rpc;

using System.Collections.Generic;
using System.Runtime.Serialization;
using Foundation.Common.Location;

namespace Vpn.Common.Rpc.Queries
{
    [DataContract]
    [KnownType(typeof(SDKVpnLocation))]
    public sealed class VirtualLocationResponse : Response
    {
        /// <summary>
        /// Gets the locations.
        /// </summary>
        /// <value>
        /// The locations.
        /// </value>
        [DataMember]
        public IEnumerable<SDKVpnLocation> Locations {
            get => _locations;
            // The init-only setter lets an object initializer replace the readonly field during
            // construction.
            init => _locations = value;
        }

        private readonly IEnumerable<SDKVpnLocation> _locations;

        public VirtualLocationResponse()
            : base()
        {
            // Starts as an empty list, so Locations is non-null unless an initializer assigns
            // null.
            this._locations = new List<SDKVpnLocation>();
        }
    }
}
