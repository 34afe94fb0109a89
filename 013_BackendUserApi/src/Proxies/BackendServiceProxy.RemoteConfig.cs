/*
 * Fetches the per-carrier remote configuration with a GET. The parameters become query values and
 * a time-based value is added. The URI is then built against the current base address, and the
 * response is mapped to RemoteConfigResponse.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Backend.UserApi.Extensions;
using Backend.UserApi.Misc;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;
using Microsoft.Extensions.Logging;

namespace Backend.UserApi.Proxies
{
    internal static partial class BackendServiceProxy
    {
        internal static Task<RemoteConfigResponse> RemoteConfigAsync(RemoteConfigParams parameters, CancellationToken token)
        {
            var outputs = parameters.GenerateUrlQueryParams();
            // DateTime.Now.Ticks counts 100-nanosecond steps, so calls made at different moments
            // get different URLs under the query name _.
            outputs.Add(new QueryKeyValue(Constants.REQUEST_SYNC_QUERY_NAME, DateTime.Now.Ticks));
            // The path begins with a slash, so it replaces any path of the base: a base whose path
            // is /api/ gives a URI whose path is just /remoteConfig. The WireGuard paths below
            // resolve the same way. CurrentBaseUri is read on each call.
            var uri = new Uri(HttpClientManager.CurrentBaseUri, Constants.REMOTE_CONFIG_API_PATH)
                .BuildUrlParameters(outputs.ToArray());
            // Logging is skipped when no metrics logger is set.
            _metricsLogger?.LogDebug(Constants.LOGGER_TEMPLATE_INFO, uri);
            return HttpClientManager.GetAsync(uri, parameters.AccessToken, token)
                .Execute(uri, RemoteConfigParams.ResponseMapper);
        }
    }

    internal static partial class Constants
    {
        internal static string REMOTE_CONFIG_API_PATH = "/remoteConfig";

        // query names
        internal static string REQUEST_SYNC_QUERY_NAME = "_";

        // WireGuard node paths
        internal static string CONNECT_SERVICE_WIREGUARD = "/wireguard/connect";
        internal static string UPDATE_SERVICE_WIREGUARD = "/wireguard/update";
        internal static string WATCH_SERVICE_WIREGUARD = "/wireguard/watch";
        internal static string DISCONNECT_SERVICE_WIREGUARD = "/wireguard/disconnect";
    }
}
