/*
 * Runs a pending HTTP call and turns it into a typed backend response object instead of letting
 * failures escape. Execute times the call, hands a successful message to the response mapper, and
 * on any failure builds an empty response stamped with elapsed time and request address. It then
 * routes the exception into PopulateErrorResponse. PopulateErrorResponse maps known exception
 * kinds to an error message, result code and metadata. It ends by overriding the result with
 * NoInternetConnection for ping or DNS-server failures.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Model.Exceptions;
using Backend.UserApi.Responses;
using Backend.UserApi.Mappers;

namespace Backend.UserApi.Extensions
{
	internal static class ResponseExtension
	{
		/// <summary>
		/// Failures do not propagate out of this method: exceptions thrown inside the try blocks
		/// are caught and recorded on the returned response.
		/// </summary>
		internal static async Task<T> Execute<T>(this Task<HttpResponseMessage> method, Uri address, ResponseMapper<T> responseMapper) where T : BaseBackendResponse, new()
		{
			// Timing covers only the awaited call; it stops before mapping, or as soon as a
			// failure is caught.
			Stopwatch stopwatch = Stopwatch.StartNew();
			T response = default(T);
			try
			{
				try
				{
					HttpResponseMessage httpResponse = await method.ConfigureAwait(false);
					stopwatch.Stop();
					response = await responseMapper.FromResponse(httpResponse, stopwatch.Elapsed).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					stopwatch.Stop();
					// Passing true allows a non-public parameterless constructor. The response is
					// built here so the outer catch always has an object carrying Duration and
					// RequestUri to fill.
					response = (T)Activator.CreateInstance(typeof(T), true);
					response.Metadata = new HttpMetadata
					{
						Duration = stopwatch.Elapsed,
						RequestUri = address
					};
					// Rethrows with the original stack trace preserved so the outer handlers below
					// classify the real exception.
					ExceptionDispatchInfo.Capture(ex).Throw();
					throw;
				}
			}
			catch (AggregateException ex)
			{
				// A BackendApiRequestException inside the aggregate is preferred over the first
				// inner exception, since it carries socket and HTTP metadata.
				Exception innerException = ex.InnerExceptions.FirstOrDefault((Exception p) => p is BackendApiRequestException) ?? ex.InnerExceptions.FirstOrDefault();
				if (innerException != null)
				{
					response.PopulateErrorResponse(innerException);
				}
				else
				{
					response.PopulateErrorResponse(ex);
				}
			}
			catch (Exception ex)
			{
				response.PopulateErrorResponse(ex);
			}
			return response;
		}

		internal static void PopulateErrorResponse(this BaseResponse response, Exception ex)
		{
			// The inner exception is stored when present, so a wrapped exception is recorded by
			// its cause.
			response.Exception = ex.InnerException ?? ex;
			BaseBackendResponse baseBackendResponse = response as BaseBackendResponse;
			if (baseBackendResponse != null)
			{
				if (response.Metadata == null)
				{
					response.Metadata = new HttpMetadata();
				}
				BackendApiRequestException requestException = ex as BackendApiRequestException;
				string errorMessage;
				if (requestException != null)
				{
					// Replaces the metadata built in Execute, so its Duration and RequestUri are
					// lost in favour of the exception's own.
					response.Metadata = requestException.Metadata;
					SocketError? socketCode = requestException.Metadata.SocketCode;
					if (socketCode.HasValue && socketCode.GetValueOrDefault() != SocketError.Success)
					{
						string format = "Socket error: {0} ({1}) - {2}";
						object socketCodeName = requestException.Metadata.SocketCode;
						socketCode = requestException.Metadata.SocketCode;
						// For example, a timed-out socket gives "Socket error: TimedOut (10060) -
						// " followed by the exception message.
						errorMessage = string.Format(format, socketCodeName, (int)socketCode.Value, requestException.Message);
					}
					else
					{
						errorMessage = requestException.Message;
					}
					baseBackendResponse.SetError(errorMessage);
					baseBackendResponse.RawResult = requestException.Message;
					baseBackendResponse.Result = requestException.ToResponseResult();
				}
				else
				{
					BackendAddressBlockedException blockedException = ex as BackendAddressBlockedException;
					if (blockedException != null)
					{
						baseBackendResponse.SetError(blockedException.Message);
						baseBackendResponse.Result = ResponseResult.ServerUnavailable;
						baseBackendResponse.Metadata.RequestUri = blockedException.Address;
					}
					else
					{
						ApiUnhandledException unhandledException = ex as ApiUnhandledException;
						if (unhandledException != null)
						{
							baseBackendResponse.SetError(unhandledException.Message);
							// These two branches overwrite the Exception stored above with the
							// outer exception itself, not its inner one.
							baseBackendResponse.Exception = unhandledException;
							baseBackendResponse.Result = ResponseResult.Error;
							baseBackendResponse.Metadata.RequestUri = unhandledException.ApiAddress;
						}
						else
						{
							// Strips the generic aggregate prefix so only the specific failure
							// text remains.
							baseBackendResponse.SetError(ex.Message.Replace("One or more errors occurred. ", string.Empty));
							baseBackendResponse.Exception = ex;
							baseBackendResponse.Result = ResponseResult.Error;
						}
					}
				}
				Exception exception = response.Exception;
				bool noConnection;
				// Checked after the branches, so NoInternetConnection wins over any Result set
				// above.
				if (!(exception is PingException) && !(exception is SystemDnsServersNotFoundException))
				{
					noConnection = false;
				}
				else
				{
					noConnection = true;
				}
				if (noConnection)
				{
					baseBackendResponse.Result = ResponseResult.NoInternetConnection;
				}
			}
		}
	}
}
