using System.Runtime.Serialization;

namespace Foundation.Rpc;

/// <summary>
/// A message the service pushes to the subscribed client. Derived DataContracts are found by <see cref="KnownTypesHelper"/>.
/// </summary>
[DataContract]
public abstract class Callback
{
}
