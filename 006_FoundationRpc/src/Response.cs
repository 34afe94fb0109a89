using System.Runtime.Serialization;

namespace Foundation.Rpc;

/// <summary>
/// The answer to a <see cref="Query"/>. Derived DataContracts are found by <see cref="KnownTypesHelper"/>.
/// </summary>
[DataContract]
public abstract class Response
{
}
