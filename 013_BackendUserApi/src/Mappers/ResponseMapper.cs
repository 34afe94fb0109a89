/*
 * Maps each backend HTTP answer to a typed response. FromResponse reads the body once as text,
 * deserializes it, attaches the HTTP metadata, adds an error for non-success status codes and then
 * sets Result. Only JsonException is caught, so other failures, such as reading the content, reach
 * the caller. The empty subclasses fix T for each response type, and the virtual members let a
 * subclass change how the body is read.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Responses;
using Newtonsoft.Json;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Turns an HTTP answer into a response object: the JSON body gives the fields, "result" the
    /// Result (by name, e.g. "NOT_AUTHORIZED" is NotAuthorized), and a body without a result takes
    /// its Result from the status code.
    /// </summary>
    internal class ResponseMapper<T> where T : BaseBackendResponse, new()
    {
        /// <summary>
        /// The header's first value becomes Metadata.RequestId; when the header is missing,
        /// RequestId stays null.
        /// </summary>
        internal const string RequestIdHeader = "X-Request-Id";

        internal virtual async Task<T> FromResponse(HttpResponseMessage message, TimeSpan duration)
        {
            var data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

            T response;
            try
            {
                // A body that deserializes to null still yields an empty T, so later steps never
                // see null.
                response = FromResponse(data) ?? new T();
            }
            catch (JsonException ex)
            {
                // A body that is no JSON of this shape (an HTML error page, say) keeps the
                // status-based result below and carries the parse error.
                response = new T();
                response.SetError(ex.Message);
            }

            // Metadata is set on every path, including a body that failed to parse.
            response.Metadata = new HttpMetadata
            {
                StatusCode = message.StatusCode,
                RequestUri = message.RequestMessage?.RequestUri,
                Duration = duration,
                RequestId = message.Headers.TryGetValues(RequestIdHeader, out var ids) ? ids.FirstOrDefault() : null,
            };

            if (!message.IsSuccessStatusCode)
            {
                // The whole body is kept for failed statuses only.
                response.Metadata.RawError = data;
                if (string.IsNullOrEmpty(response.Error))
                {
                    // Used only when the body gave no error; for example, a 503 with reason
                    // Service Unavailable gives "503 Service Unavailable".
                    response.SetError($"{(int)message.StatusCode} {message.ReasonPhrase}");
                }
            }

            // Runs last; the parsed value comes from the body's raw result first and from the
            // status code second.
            response.SetResult(response.RawResult, ParseResult(response.RawResult, message.StatusCode));
            return response;
        }

        internal virtual T FromResponse(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }

        internal static ResponseResult ParseResult(string rawResult, HttpStatusCode statusCode)
        {
            if (!string.IsNullOrEmpty(rawResult))
            {
                // Underscores are removed and case is ignored, so "NOT_AUTHORIZED" matches
                // NotAuthorized. IsDefined rejects numeric text such as "42" that TryParse
                // accepts, and unknown names give Error. A body result wins over the status, so a
                // 500 with "OK" gives Ok.
                return Enum.TryParse(rawResult.Replace("_", string.Empty), true, out ResponseResult result)
                    && Enum.IsDefined(typeof(ResponseResult), result)
                    ? result
                    : ResponseResult.Error;
            }

            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    return ResponseResult.Ok;
                case HttpStatusCode.BadRequest:
                    return ResponseResult.BadRequest;
                case HttpStatusCode.Unauthorized:
                    return ResponseResult.NotAuthorized;
                case HttpStatusCode.Forbidden:
                    return ResponseResult.Forbidden;
                case HttpStatusCode.NotFound:
                    return ResponseResult.NotFound;
                case HttpStatusCode.RequestTimeout:
                    return ResponseResult.RequestTimeout;
                case HttpStatusCode.TooManyRequests:
                    return ResponseResult.TooManyRequests;
                case HttpStatusCode.InternalServerError:
                    return ResponseResult.InternalServerError;
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                    return ResponseResult.ServerUnavailable;
                default:
                    // Any other 2xx, for example 204, counts as Ok; every other unlisted code,
                    // such as 3xx or 409, is Error.
                    return (int)statusCode is >= 200 and < 300 ? ResponseResult.Ok : ResponseResult.Error;
            }
        }
    }

    internal class ProvideResponseMapper : ResponseMapper<ProvideResponse> { }

    internal class PurchaseResponseMapper : ResponseMapper<PurchaseResponse> { }

    internal class RemainingTrafficResponseMapper : ResponseMapper<RemainingTrafficResponse> { }

    internal class VerifyResponseMapper : ResponseMapper<VerifyResponse> { }

    internal class WireguardConnectResponseMapper : ResponseMapper<WireguardConnectResponse> { }

    internal class WireguardUpdateResponseMapper : ResponseMapper<WireguardUpdateResponse> { }

    internal class WireguardWatchResponseMapper : ResponseMapper<WireguardWatchResponse> { }
}
