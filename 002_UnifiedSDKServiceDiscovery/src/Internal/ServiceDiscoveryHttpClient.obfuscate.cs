/*
 * Sends GET and POST requests to a given URI and returns the response body as text, or as an
 * object deserialized from JSON. Each public call builds its request in a local function and
 * passes it to SendAsync. SendAsync creates a short-lived HttpClient, adds an optional bearer
 * token, and records the status code and Request-Context header into the caller's
 * ResponseMetadata. Non-success responses raise ServiceDiscoveryWebException carrying the body.
 * POST bodies come from JsonParameterSerializer, which writes each value as a JSON string or
 * nested object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnifiedSDK.ServiceDiscovery;

namespace UnifiedSDK.ServiceDiscovery.Internal
{
    /// <summary>
    /// Only reads: a string target receives the raw JSON text of the current token, so an object or
    /// array arrives unparsed, e.g. {"a":1} as that literal text. Writing through it throws
    /// NotSupportedException.
    /// </summary>
    internal class RawJsonStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return (string)JRaw.Create(reader).Value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    internal static class ServiceDiscoveryHttpClient
    {
        static readonly ILogger Logger = new LoggerFactory().CreateLogger(typeof(ServiceDiscoveryHttpClient).FullName);

        public static async Task<TResult> PostAsync<TResult>(Uri uri, Dictionary<string, object> parameters, ResponseMetadata responseMetadata, string bearerToken = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Uses JsonConvert's default settings. A non-success status throws inside the inner
            // call, so deserialization is never reached.
            return JsonConvert.DeserializeObject<TResult>(await PostAsync(uri, parameters, responseMetadata, bearerToken, cancellationToken));
        }

        public static Task<string> PostAsync(Uri uri, Dictionary<string, object> parameters, ResponseMetadata responseMetadata, string bearerToken = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync(uri, parameters, PostRequest, responseMetadata, bearerToken, cancellationToken);

            Task<HttpResponseMessage> PostRequest(HttpClient httpClient)
            {
                StringContent content = null;
                string data = null;
                // With null parameters the POST goes out with no body and the trace log shows
                // empty data.
                if (parameters != null)
                {
                    data = JsonParameterSerializer.Serialize(parameters);
                    content = new StringContent(data, Encoding.UTF8, "application/json");
                }
                Logger.LogTrace("POST {Uri} DATA: [{Data}]", uri, data ?? "");
                return httpClient.PostAsync(uri, content, cancellationToken);
            }
        }

        private static async Task<string> SendAsync(Uri uri, Dictionary<string, object> parameters, RequestFunc requestFunc, ResponseMetadata responseMetadata, string bearerToken = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A client is created and disposed per call, so the bearer header set below applies
            // only to this request.
            using (var httpClient = new HttpClient())
            {
                if (bearerToken != null)
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                }

                var response = await requestFunc(httpClient);
                var content = response.Content;

                // The body is read before the status check so the exception message can include
                // it.
                var body = await content.ReadAsStringAsync();

                var statusCode = response.StatusCode;

                // responseMetadata is written on success and failure alike, so it must not be
                // null. The thrown exception carries this same instance.
                responseMetadata.StatusCode = statusCode;

                CopyResponseProperties(responseMetadata, response);

                Logger.LogTrace("GET {Uri} RESPONSE: [{HttpStatusCode}/{HttpStatusName}].", uri, (int)statusCode, statusCode);

                if (response.IsSuccessStatusCode)
                {
                    return body;
                }

                throw new ServiceDiscoveryWebException($"GET Request threw HttpStatusCode {(int)statusCode}/{statusCode} with response [{body}]",
                    statusCode,
                    uri,
                    responseMetadata);
            }
        }

        private static void CopyResponseProperties(ResponseMetadata responseMetadata, HttpResponseMessage response)
        {
            if (response.Headers.Contains("Request-Context"))
            {
                // Only the first value of the header is kept.
                responseMetadata.Properties.Add("Request-Context", response.Headers.GetValues("Request-Context").First());
            }
        }

        public static Task<string> GetAsync(Uri uri, Dictionary<string, object> parameters, ResponseMetadata responseMetadata, string bearerToken = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync(uri, parameters, GetRequest, responseMetadata, bearerToken, cancellationToken);

            Task<HttpResponseMessage> GetRequest(HttpClient httpClient)
            {
                return httpClient.GetAsync(uri, cancellationToken);
            }
        }

        public delegate Task<HttpResponseMessage> RequestFunc(HttpClient client);
    }

    internal static class JsonParameterSerializer
    {
        public static string Serialize(IDictionary<string, object> parameters)
        {
            var builder = new StringBuilder();
            builder.Append("{");
            // Keys are escaped and quoted by JsonConvert.ToString. An empty dictionary gives {}.
            builder.Append(string.Join(",", parameters.Select(pair => JsonConvert.ToString(pair.Key) + ":" + SerializeValue(pair.Value)).ToArray()));
            builder.Append("}");
            return builder.ToString();
        }

        private static string SerializeValue(object value)
        {
            if (value is string text)
            {
                return JsonConvert.ToString(text);
            }

            // Nested dictionaries recurse into Serialize, producing a nested JSON object.
            if (value is IDictionary<string, object> dictionary)
            {
                return Serialize(dictionary);
            }

            // Anything not a string or dictionary is written as its ToString() text in quotes, so
            // 5 becomes "5" and true becomes "True". A null value reaches value.ToString() and
            // throws NullReferenceException.
            return SerializeValue(value.ToString());
        }
    }
}
