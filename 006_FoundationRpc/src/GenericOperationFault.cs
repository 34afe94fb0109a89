using System.Runtime.Serialization;

namespace Foundation.Rpc;

/// <summary>
/// Fault detail of a failed channel operation.
/// </summary>
[DataContract]
public class GenericOperationFault
{
}
