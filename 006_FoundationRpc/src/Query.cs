using System.Runtime.Serialization;

namespace Foundation.Rpc;

/// <summary>
/// A request the service answers with a <see cref="Response"/>. Derived DataContracts are found by <see cref="KnownTypesHelper"/>.
/// </summary>
[DataContract]
public abstract class Query
{
}
