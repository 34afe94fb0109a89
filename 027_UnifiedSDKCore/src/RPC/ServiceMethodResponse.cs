/*
 * Adds a service error code to a method response; the parameterless constructor sets it to None,
 * the others take it from the caller beside the base-response arguments.
 */
namespace UnifiedSDK.Core.RPC;

using System;

[Serializable]
public class ServiceMethodResponse : MethodResponse
{
	public ServiceMethodResponse()
	{
		ServiceError = Model.Enums.ServiceError.None;
	}

	public ServiceMethodResponse(MethodResponse source, Model.Enums.ServiceError error) : base(source)
	{
		ServiceError = error;
	}

	public ServiceMethodResponse(Model.Enums.ResponseResult result, Model.Enums.ServiceError error, String message) : base(result, message)
	{
		ServiceError = error;
	}

	/// <summary>
	/// Nullable, so it can be set to null after any constructor runs.
	/// </summary>
	public Model.Enums.ServiceError? ServiceError { get; set; }
}
