/*
 * Chainable helpers that put an error message on a response and return the same instance. One
 * variant also marks the response as NotResponding.
 */
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Extensions
{
	internal static class ResultExtension
	{
		internal static T SetErrorState<T>(this T requestResult, string errorMessage = null) where T : BaseBackendResponse
		{
			requestResult.SetError(errorMessage);
			return requestResult;
		}

		internal static T SetNotRespondingErrorState<T>(this T requestResult, string errorMessage = null) where T : BaseBackendResponse
		{
			requestResult.SetError(errorMessage);
			// Set after SetError, so this value is what remains, whatever SetError itself assigns.
			requestResult.Result = ResponseResult.NotResponding;
			return requestResult;
		}
	}
}
