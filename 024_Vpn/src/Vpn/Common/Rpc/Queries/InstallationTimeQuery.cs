/*
 * Empty data-contract query with no data members beyond those of Query.
 */
using System.Runtime.Serialization;
using Foundation.Rpc;

namespace Vpn.Common.Rpc.Queries
{
    [DataContract]
    public sealed class InstallationTimeQuery : Query
    {
    }
}
