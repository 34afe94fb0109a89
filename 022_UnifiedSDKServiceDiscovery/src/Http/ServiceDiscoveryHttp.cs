/*
 * Sends service-discovery requests through HttpClientManager, either as a JSON POST or a plain
 * GET, and passes both through one shared step that reads the body, records the status and
 * optional server time into the caller's ResponseMetadata, then returns the body or throws. The
 * typed POST overload adds Json.NET deserialization on top of the string result. Callers must
 * supply a non-null ResponseMetadata, because it is written before success is checked.
 */
using Backend.UserApi.Misc;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.ServiceDiscovery;

namespace UnifiedSDK.ServiceDiscovery.Http
{
    static class ServiceDiscoveryHttp
    {
        private static readonly Logger Log;

        public static async Task<TResult> PostAsync<TResult>(Uri uri, Dictionary<string, object> parameters, ResponseMetadata responseMetadata, string bearerToken = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Deserialization runs only when the string overload returns, which happens only for
            // success statuses.
            return JsonConvert.DeserializeObject<TResult>(await PostAsync(uri, parameters, responseMetadata, bearerToken, cancellationToken).ConfigureAwait(continueOnCapturedContext: false));
        }

        public static Task<string> PostAsync(Uri uri, Dictionary<string, object> parameters, ResponseMetadata responseMetadata, string bearerToken = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync(uri, async delegate
            {
                string parameters2 = JsonConvert.SerializeObject(parameters);
                // Awaiting inside the using block keeps the content alive until the POST has
                // completed.
                using (StringContent content = new StringContent(parameters2, Encoding.UTF8, "application/json"))
                {
                    Log.Trace(string.Format("Service Discovery request to URL '{0}' with content '{1}'", uri, parameters2 ?? "(no parameters)"));
                    return await HttpClientManager.PostAsync(uri, bearerToken, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
            }, responseMetadata);
        }

        public static Task<string> GetAsync(Uri uri, ResponseMetadata responseMetadata, string bearerToken = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync(uri, delegate
            {
                Log.Trace(string.Format("Service Discovery request to URL '{0}'", uri));
                return HttpClientManager.GetAsync(uri, bearerToken, cancellationToken);
            }, responseMetadata);
        }

        private static async Task<string> SendAsync(Uri uri, RequestFunc requestFunc, ResponseMetadata responseMetadata)
        {
            // The body is read before the status check so a failing response's text can go into
            // the exception message.
            HttpResponseMessage response = await requestFunc().ConfigureAwait(continueOnCapturedContext: false);
            string text = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            HttpStatusCode statusCode = response.StatusCode;
            // Metadata is filled before the success check, so the exception thrown below already
            // carries status and server time.
            responseMetadata.StatusCode = statusCode;
            AddServerTime(responseMetadata, response);
            Log.Trace(string.Format("Service Discovery response from URL '{0}': HTTP status {1} ({2})", uri, (int)statusCode, statusCode));
            if (response.IsSuccessStatusCode)
            {
                return text;
            }
            throw new ServiceDiscoveryWebException(string.Format("Service Discovery operation failed. HTTP status: {0} ({1}).. Message: {2}", (int)statusCode, statusCode, text), statusCode, uri, responseMetadata);
        }

        private static void AddServerTime(ResponseMetadata responseMetadata, HttpResponseMessage response)
        {
            // The header is optional; when it holds several values only the first is stored.
            if (response.Headers.Contains("X-Server-Time-Ms"))
            {
                responseMetadata.Properties.Add("ServerTimeMs", response.Headers.GetValues("X-Server-Time-Ms").First());
            }
        }

        static ServiceDiscoveryHttp()
        {
            Log = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// The delegate lets SendAsync share logging and error handling regardless of HTTP method
        /// or content.
        /// </summary>
        public delegate Task<HttpResponseMessage> RequestFunc();
    }
}
