/*
 * Serializable response that adds one DateTimeOffset data member, InstalledTimed, to the fields of
 * Response.
 */
using System;
using System.Runtime.Serialization;
using Foundation.Rpc;

namespace Vpn.Common.Rpc.Queries
{
    [DataContract]
    public sealed class InstallationTimeResponse : Response
    {
        [DataMember]
        public DateTimeOffset InstalledTimed { get; set; }
    }
}
