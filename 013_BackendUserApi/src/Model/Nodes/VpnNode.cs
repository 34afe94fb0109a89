/*
 * Base of the VPN node types: each subclass supplies ServerRepresentation, and ToString wraps the
 * AttributesToString output in object{...}.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;

namespace Backend.UserApi.Model.Nodes
{
    [DataContract]
    public abstract class VpnNode
    {
        [StringifyIncluded]
        public abstract string ServerRepresentation { get; }

        /// <summary>
        /// Internal, so only types in this assembly can derive from it.
        /// </summary>
        internal VpnNode()
        {

        }

        [StringifyIncluded]
        public virtual bool IsAutomatic => false;

        public override string ToString()
        {
            var attributes = this.AttributesToString();
            return "object{" + attributes + "}";
        }
    }
}
