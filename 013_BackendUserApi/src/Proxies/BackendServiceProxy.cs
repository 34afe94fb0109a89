/*
 * Sends the account and WireGuard calls to the backend. For account calls, each method builds a
 * URI on HttpClientManager.CurrentBaseUri, adds query pairs taken from properties that carry
 * ParamNameAttribute, logs the URI, sends a GET or POST and hands the reply to Execute with that
 * request's ResponseMapper. The WireGuard calls instead post a serialized string body to the
 * server named in their parameters, time the exchange and pass the elapsed time to the mapper. The
 * only shared state is the optional logger, which is set by RegisterLogger. Until RegisterLogger
 * runs, every log call is skipped through the null-conditional operator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;
using Microsoft.Extensions.Logging;

// ReSharper disable IdentifierTypo
// ReSharper disable StringLiteralTypo

namespace Backend.UserApi.Proxies
{
    internal static partial class BackendServiceProxy
    {
        #region Private Properties

        /// <summary>
        /// Stays null until RegisterLogger gets a non-null factory, so every use of it is written
        /// as _metricsLogger?.
        /// </summary>
        private static ILogger _metricsLogger;

        #endregion

        #region Internal Methods

        /// <summary>
        /// Can be called again to replace the logger, and passing a null factory clears it back to
        /// null.
        /// </summary>
        internal static void RegisterLogger(ILoggerFactory factory)
        {
            // The category is the type's full name, and the constant name is used only when
            // FullName is null.
            _metricsLogger = factory?.CreateLogger(typeof(BackendServiceProxy).FullName ??
                                                   Constants.BACKEND_SERVICE_PROXY_LOGGER_NAME);
        }

        /// <summary>
        /// Marked async so the awaited send completes before the using declaration disposes the
        /// form content.
        /// </summary>
        internal static async Task<LoginResponse> LoginAsync(LoginParams parameters, CancellationToken token)
        {
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.LOGIN_API_PATH);
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            // The form body comes from the parameters' own SerializeRequest, not from the
            // reflection-based query builder used by the other calls.
            using var content = new FormUrlEncodedContent(parameters.SerializeRequest());
            return await HttpClientManager.PostAsync(uri, content, token).Execute(uri, LoginParams.ResponseMapper)
                .ConfigureAwait(false);
        }

        internal static Task<LogoutResponse> LogoutAsync(LogoutParams parameters, CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            // Local time in 100-nanosecond ticks is added as an extra query pair, so two otherwise
            // identical calls still produce different URLs.
            outputs.Add(new QueryKeyValue(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks));
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.LOGOUT_API_PATH).BuildUrlParameters(outputs.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            // Unlike the async methods, this returns the task directly, which is fine here because
            // no content object needs to outlive the call.
            return HttpClientManager.GetAsync(uri, parameters.AccessToken, token)
                .Execute(uri, LogoutParams.ResponseMapper);
        }

        internal static Task<VerifyResponse> VerifyAsync(VerifyParams parameters, CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            outputs.Add(new QueryKeyValue(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks));
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.VERIFY_API_PATH).BuildUrlParameters(outputs.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            // Sends string.Empty rather than a token from the parameters, so this request carries
            // no access token.
            return HttpClientManager.GetAsync(uri, string.Empty, token)
                .Execute(uri, VerifyParams.ResponseMapper);
        }

        internal static Task<CredentialsResponse> CredentialsAsync(CredentialsParams parameters,
            CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            outputs.Add(new QueryKeyValue(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks));
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.CREDENTIALS_API_PATH)
                .BuildUrlParameters(outputs.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            return HttpClientManager.GetAsync(uri, parameters.AccessToken, token)
                .Execute(uri, CredentialsParams.ResponseMapper);
        }

        internal static Task<CountersResponse> CountersAsync(CountersParams parameters, CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            outputs.Add(new QueryKeyValue(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks));
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.COUNTERS_API_PATH)
                .BuildUrlParameters(outputs.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            return HttpClientManager.GetAsync(uri, parameters.AccessToken, token)
                .Execute(uri, CountersParams.ResponseMapper);
        }

        internal static Task<RemainingTrafficResponse> RemainingTrafficAsync(RemainingTrafficParams parameters,
            CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            outputs.Add(new QueryKeyValue(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks));
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.REMAINING_TRAFFIC_API_PATH)
                .BuildUrlParameters(outputs.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            return HttpClientManager.GetAsync(uri, parameters.AccessToken, token)
                .Execute(uri, RemainingTrafficParams.ResponseMapper);
        }

        internal static Task<PurchaseResponse> PurchaseAsync(PurchaseParams parameters, CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            outputs.Add(new QueryKeyValue(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks));
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.PURCHASE_API_PATH)
                .BuildUrlParameters(outputs.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            // Issued as a POST with no body, so every input travels in the query string alongside
            // the access token.
            return HttpClientManager.PostAsync(uri, parameters.AccessToken, token)
                .Execute(uri, PurchaseParams.ResponseMapper);
        }

        internal static Task<CurrentResponse> CurrentAsync(CurrentParams parameters, CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            outputs.Add(new QueryKeyValue(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks));
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.CURRENT_API_PATH)
                .BuildUrlParameters(outputs.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            return HttpClientManager.GetAsync(uri, parameters.AccessToken, token)
                .Execute(uri, CurrentParams.ResponseMapper);
        }

        internal static Task<ProvideResponse> ProvideAsync(ProvideParams parameters, CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            // Uses the VpnNode overload below when the property's static type is VpnNode, so only
            // custom-location fields are added from the node.
            var node = parameters.VpnNode.GenerateUrlQueryParams();
            var localOutputs = new List<QueryKeyValue> { new(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks) };
            localOutputs.AddRange(node);
            // The final order is the parameters' own pairs, then the tick value, then the node
            // pairs.
            outputs.AddRange(localOutputs);
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.PROVIDER_API_PATH)
                .BuildUrlParameters(outputs.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            return HttpClientManager.GetAsync(uri, parameters.AccessToken, token)
                .Execute(uri, ProvideParams.ResponseMapper);
        }

        /// <summary>
        /// Unlike most of the calls above, this one adds no tick value, so identical inputs give
        /// the same URL.
        /// </summary>
        internal static Task<FeedbackResponse> FeedbackAsync(FeedbackParams parameters, CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.FEEDBACK_API_PATH)
                .BuildUrlParameters(outputs.ToArray());

            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);

            return HttpClientManager.PostAsync(uri, parameters.AccessToken, token)
                .Execute(uri, FeedbackParams.ResponseMapper);
        }

        internal static Task<LocationsResponse> LocationsAsync(LocationsParams parameters, CancellationToken token)
        {
            var queries = parameters.GenerateUrlQueryParams();
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.LOCATIONS_API_PATH)
                .BuildUrlParameters(queries.ToArray());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            // The mapper comes from the parameters instance here, while the other calls use a
            // static ResponseMapper on their parameter type.
            return HttpClientManager.GetAsync(uri, parameters.AccessToken, token)
                .Execute(uri, parameters.ResponseMapper);
        }

        /// <summary>
        /// Talks to parameters.Server, not CurrentBaseUri, through PostWithAddressAsync.
        /// </summary>
        internal static async Task<WireguardConnectResponse> WireguardConnectAsync(WireguardConnectParams parameters,
            CancellationToken token)
        {
            // The stopwatch starts before the URI and body are built, so the elapsed time includes
            // serialization as well as the request.
            var time = Stopwatch.StartNew();
            var uri = new Uri(parameters.Server, Constants.CONNECT_SERVICE_WIREGUARD);
            using var content = new StringContent(parameters.SerializeRequest());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            var message =
                await HttpClientManager.PostWithAddressAsync(uri, content, token)
                    .ConfigureAwait(false);
            // Stopped before FromResponse runs, so the time spent mapping the reply is not counted
            // in the elapsed value.
            time.Stop();
            return await WireguardConnectParams.ResponseMapper.FromResponse(message, time.Elapsed)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Follows the same time, post and map sequence as WireguardConnectAsync but uses the
        /// update path and the session parameters.
        /// </summary>
        internal static async Task<WireguardUpdateResponse> WireguardUpdateAsync(WireguardSessionParams parameters,
            CancellationToken token)
        {
            var time = Stopwatch.StartNew();
            var uri = new Uri(parameters.Server, Constants.UPDATE_SERVICE_WIREGUARD);
            using var content = new StringContent(parameters.SerializeRequest());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            var message =
                await HttpClientManager.PostWithAddressAsync(uri, content, token)
                    .ConfigureAwait(false);
            time.Stop();
            return await WireguardSessionParams.ResponseMapper.FromResponse(message, time.Elapsed)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Follows the same timed pattern, against the watch path.
        /// </summary>
        internal static async Task<WireguardWatchResponse> WireguardWatchAsync(WireguardWatchParams parameters,
            CancellationToken token)
        {
            var time = Stopwatch.StartNew();
            var uri = new Uri(parameters.Server, Constants.WATCH_SERVICE_WIREGUARD);
            using var content = new StringContent(parameters.SerializeRequest());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            var message =
                await HttpClientManager.PostWithAddressAsync(uri, content, token)
                    .ConfigureAwait(false);
            time.Stop();
            return await WireguardWatchParams.ResponseMapper.FromResponse(message, time.Elapsed)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Not timed and not mapped, and it shares WireguardSessionParams with the update call.
        /// </summary>
        internal static async Task<bool> WireguardDisconnectAsync(WireguardSessionParams parameters,
            CancellationToken token)
        {
            var uri = new Uri(parameters.Server, Constants.DISCONNECT_SERVICE_WIREGUARD);
            using var content = new StringContent(parameters.SerializeRequest());
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            var response =
                await HttpClientManager.PostWithAddressAsync(uri, content, token)
                    .ConfigureAwait(false);
            // The body is read and then discarded. The status code is never inspected, so the
            // method returns true whenever no exception is thrown.
            await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// The URI and content come ready-made from the parameters, so nothing is built or
        /// serialized here.
        /// </summary>
        internal static async Task<bool> SendReportingEvent(ReportingParams parameters, CancellationToken token)
        {
            var response = await HttpClientManager.PostWithAddressAsync(parameters.RequestUri, parameters.Content,
                token).ConfigureAwait(false);
            // Logged after any completed response, before the status is checked.
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_REPORTING_SUCCESS, parameters.RequestUri);
            // True only for 2xx status codes.
            return response.IsSuccessStatusCode;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only a VpnCustomLocation yields pairs, and any other node gives an empty list. The
        /// custom name is always added. ProxyOptimal then takes priority over ProxyLocation. For
        /// example, ProxyOptimal true with ProxyLocation "x" adds only the optimal flag, while
        /// ProxyOptimal false with an empty ProxyLocation adds only the name.
        /// </summary>
        private static List<QueryKeyValue> GenerateUrlQueryParams(this VpnNode o)
        {
            var output = new List<QueryKeyValue>();
            if (o is VpnCustomLocation custom)
            {
                output.Add(new QueryKeyValue(Constants.CUSTOM_LOCATION_QUERY_NAME, custom.ServerRepresentation));
                if (custom.ProxyOptimal)
                    output.Add(new QueryKeyValue(Constants.OPTIMAL_PROXY_QUERY_NAME, custom.ProxyOptimal));
                else if (!string.IsNullOrEmpty(custom.ProxyLocation))
                {
                    output.Add(new QueryKeyValue(Constants.PROXY_LOCATION_QUERY_NAME, custom.ProxyLocation));
                }

                return output;
            }

            return output;
        }

        /// <summary>
        /// Acts as a fallback for any object. Overload resolution prefers the VpnNode version when
        /// the static type matches.
        /// </summary>
        private static List<QueryKeyValue> GenerateUrlQueryParams(this object o)
        {
            // Reads only the public properties that carry ParamNameAttribute, so a property
            // without the attribute never reaches the URL.
            var props = o.GetType().GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(ParamNameAttribute)));
            var output = new List<QueryKeyValue>();
            foreach (var p in props)
            {
                var attr = p.GetCustomAttribute<ParamNameAttribute>();
                // The raw value is stored as an object, null included, and turning it into text is
                // left to QueryKeyValue and BuildUrlParameters.
                output.Add(new QueryKeyValue(attr.ParamName, p.GetValue(o)));
            }

            return output;
        }

        #endregion
    }

    internal static partial class Constants
    {
        #region Private Properties

        // paths
        internal static string LOGIN_API_PATH = "/UserAuthorization";
        /// <summary>
        /// These paths are combined with CurrentBaseUri through the Uri(Uri, string) constructor in
        /// the methods above.
        /// </summary>
        internal static string VERIFY_API_PATH = "/refreshAccessToken";
        internal static string CREDENTIALS_API_PATH = "/credentials";
        internal static string COUNTERS_API_PATH = "/counters";
        internal static string REMAINING_TRAFFIC_API_PATH = "remainingTraffic";
        internal static string PURCHASE_API_PATH = "/startFreeSession";
        internal static string CURRENT_API_PATH = "/current";
        internal static string PROVIDER_API_PATH = "/provide";
        internal static string FEEDBACK_API_PATH = "/feedback";
        internal static string LOCATIONS_API_PATH = "/locations1";
        internal static string LOGOUT_API_PATH = "/logout";

        // query names
        internal static string CUSTOM_LOCATION_QUERY_NAME = "fakeServerName";
        /// <summary>
        /// Gets the boolean ProxyOptimal value, which is added only when it is true.
        /// </summary>
        internal static string OPTIMAL_PROXY_QUERY_NAME = "optimalProxy";
        /// <summary>
        /// Added only when ProxyOptimal is false and ProxyLocation is non-empty.
        /// </summary>
        internal static string PROXY_LOCATION_QUERY_NAME = "proxyCountry";

        // logger messages
        internal static string BACKEND_SERVICE_PROXY_LOGGER_NAME = "BackendServiceProxy";
        /// <summary>
        /// The {0} placeholder is filled with the request URI passed to LogDebug.
        /// </summary>
        internal static string LOGGER_TEMPLATE_INFO = "Request to: {0}";
        /// <summary>
        /// The {0} placeholder is filled with the reporting request URI.
        /// </summary>
        internal static string LOGGER_TEMPLATE_REPORTING_SUCCESS = "Reporting event sent, {0}.";

        #endregion
    }
}
