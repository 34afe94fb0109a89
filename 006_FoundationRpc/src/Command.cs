using System.Runtime.Serialization;

namespace Foundation.Rpc;

/// <summary>
/// A request the service carries out without an answer. Derived DataContracts are found by <see cref="KnownTypesHelper"/>.
/// </summary>
[DataContract]
public abstract class Command
{
}
