namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Backend.UserApi.Misc;
    using Newtonsoft.Json;
    using NLog;

    internal static class RequestHandler
    {
        public delegate Task<HttpResponseMessage> RequestFunc();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Deserializes the body only after a success status; failed replies throw before reaching
        /// JsonConvert, and an empty body yields the default of TResult.
        /// </summary>
        public static async Task<TResult> PostAsync<TResult>(
            Uri uri,
            Dictionary<string, object> parameters,
            ResponseMetadata responseMetadata,
            string? bearerToken = null,
            CancellationToken cancellationToken = default)
        {
            string responseString =
                await PostAsync(uri, parameters, responseMetadata, bearerToken, cancellationToken).ConfigureAwait(false);

            return JsonConvert.DeserializeObject<TResult>(responseString);
        }

        /// <summary>
        /// Sends an HTTP POST request to the API and returns the response.
        /// </summary>
        /// <param name="uri">API path to send the request to.</param>
        /// <param name="parameters">Parameters to include in the request.</param>
        /// <param name="responseMetadata">Object used to store metadata about the request and its response.</param>
        /// <param name="bearerToken">Optional bearer token to include in the request</param>
        /// <returns>The content of the response body.</returns>
        public static Task<string> PostAsync(Uri uri, Dictionary<string, object> parameters, ResponseMetadata responseMetadata, string? bearerToken = null, CancellationToken cancellationToken = default)
        {
            return ProcessRequestCore(uri, async () =>
            {
                // The body is built inside the request delegate so generation and sending happen
                // together within ProcessRequestCore.
                string requestContent = RequestStringGenerator.GetRequestString(parameters);
                // Disposed when the delegate returns, after the send has completed.
                using var requestBodyContent = new StringContent(requestContent, Encoding.UTF8, "application/json");
                Logger.Trace($"Sending POST request to Unified SD at {uri} with content {requestContent ?? "<null>"}");
                return await HttpClientManager.PostAsync(uri, bearerToken, requestBodyContent, cancellationToken).ConfigureAwait(false);
            }, responseMetadata);
        }

        /// <summary>
        /// Sends an HTTP GET request to the API and returns the response.
        /// </summary>
        /// <param name="uri">API path to send the request to.</param>
        /// <param name="responseMetadata">Object used to store metadata about the request and its response.</param>
        /// <param name="bearerToken">Optional bearer token to include in the request</param>
        /// <returns>The response.</returns>
        public static Task<string> GetAsync(Uri uri, ResponseMetadata responseMetadata, string? bearerToken = null, CancellationToken cancellationToken = default)
        {
            return ProcessRequestCore(uri, async () =>
            {
                Logger.Trace($"Sending GET request to Unified SD at {uri}.");
                return await HttpClientManager.GetAsync(uri, bearerToken, cancellationToken).ConfigureAwait(false);
            }, responseMetadata);
        }

        /// <summary>
        /// Status and request id are written to responseMetadata before the success check, so
        /// callers see them on failure too through the exception's metadata.
        /// </summary>
        private static async Task<string> ProcessRequestCore(Uri uri, RequestFunc requestFunc, ResponseMetadata responseMetadata)
        {
            var response = await requestFunc().ConfigureAwait(false);

            // The body is read before the status check so an error reply's body can be included in
            // the exception message.
            string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var statusCode = response.StatusCode;
            responseMetadata.StatusCode = statusCode;
            ExtractRequestIDMetadata(responseMetadata, response);

            Logger.Trace($"Received a reply from Unified SD at {uri} with HTTP status code {(int)statusCode} {statusCode}");

            if (response.IsSuccessStatusCode)
            {
                return responseContent;
            }
            else
            {
                throw new ServiceDiscoveryWebException(
                    $"Unified SD API request resulted in HTTP Error {(int)statusCode} {statusCode}. Response body: {responseContent}",
                    statusCode, uri, responseMetadata);
            }
        }

        private static void ExtractRequestIDMetadata(ResponseMetadata responseMetadata, HttpResponseMessage response)
        {
            if (response.Headers.Contains("x-amz-cf-id"))
            {
                // Properties.Add throws if ApiRequestID is already present, so each metadata
                // instance should be used for one response only; the first header value is kept.
                responseMetadata.Properties.Add("ApiRequestID", System.Linq.Enumerable.First(response.Headers.GetValues("x-amz-cf-id")));
            }
        }
    }
}
