/*
 * Represents the optimal-location choice as a node whose server representation is an empty string
 * and which is not automatic.
 */
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;

namespace Backend.UserApi.Model.Nodes
{
    public class OptimalLocationNode : VpnNode
    {
        public OptimalLocationNode()
        {
        }

        public override bool IsAutomatic => false;

        public override string ServerRepresentation => string.Empty;
    }
}
