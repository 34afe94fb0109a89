/*
 * Empty data-contract query with no data members beyond those of Query.
 */
using Foundation.Rpc;

using System.Runtime.Serialization;

namespace Vpn.Common.Rpc.Queries
{
    [DataContract]
    public sealed class VirtualLocationQuery : Query
    {
    }
}
