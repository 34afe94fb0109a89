/*
 * Runs timed network checks. The interface test always comes first. Then one HTTPS GET to the
 * backend, with redirects off and a 10-second timeout, adds either a certificate pass and a
 * captive-portal verdict, a certificate failure, or a captive-portal failure. The method returns
 * the elapsed seconds with two or three results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Tracking
{
    /// <summary>
    /// Checks that a network interface is up, and that the backend answers over HTTPS with a valid
    /// certificate and without being redirected elsewhere (a captive portal).
    /// </summary>
    internal sealed class NetworkAvailabilityTester : INetworkAvailabilityTester
    {
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

        public async Task<(float timeSec, List<NetworkAvailabilityTestResult> networkTests)> CheckNetworkAvailabilityAsync()
        {
            var stopwatch = Stopwatch.StartNew();
            var results = new List<NetworkAvailabilityTestResult>
            {
                new(NetworkAvailabilityTestType.NetworkInterface, NetworkInterface.GetIsNetworkAvailable(), null)
            };

            Uri address = SdkProvider.BackendProvider.BackendAddress;
            // With automatic redirects off, a redirect response stays visible, so its Location
            // header can be inspected.
            using var handler = new HttpClientHandler { AllowAutoRedirect = false };
            using var client = new HttpClient(handler) { Timeout = RequestTimeout };
            try
            {
                using HttpResponseMessage response = await client.GetAsync(address).ConfigureAwait(false);
                results.Add(new(NetworkAvailabilityTestType.HttpCertificate, true, null));

                Uri? location = response.Headers.Location;
                // Example: a Location of another host, such as a login page, gives a failed
                // captive-portal result with that address as the error. A relative Location, or
                // one on the backend host, passes.
                bool redirectedAway = location != null && location.IsAbsoluteUri && !string.Equals(location.Host, address.Host, StringComparison.OrdinalIgnoreCase);
                results.Add(new(NetworkAvailabilityTestType.CaptivePortalType, !redirectedAway, redirectedAway ? location.ToString() : null));
            }
            catch (HttpRequestException e) when (e.InnerException is AuthenticationException)
            {
                // A TLS authentication failure inside the request counts as a certificate failure,
                // with no captive-portal result.
                results.Add(new(NetworkAvailabilityTestType.HttpCertificate, false, e.InnerException.Message));
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                // A timeout arrives as TaskCanceledException; it and other request failures are
                // recorded as captive-portal failures.
                results.Add(new(NetworkAvailabilityTestType.CaptivePortalType, false, e.Message));
            }

            return ((float)stopwatch.Elapsed.TotalSeconds, results);
        }
    }
}
