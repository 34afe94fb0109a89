using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Backend.UserApi.Model
{
    /// <summary>
    /// Sends each request to the address the resolver gives for its host instead of asking the
    /// system DNS. The original host stays in the Host header, which is also the TLS server name,
    /// so virtual hosting and certificate checks work as for the host name.
    /// </summary>
    internal class CustomHttpClientHandler : HttpClientHandler
    {
        private readonly Func<string, IPAddress> resolver;

        public CustomHttpClientHandler(Func<string, IPAddress> resolver)
        {
            this.resolver = resolver;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri;
            var address = resolver(uri.Host);

            request.Headers.Host = uri.IsDefaultPort ? uri.Host : uri.Authority;
            request.RequestUri = new UriBuilder(uri) { Host = address.ToString() }.Uri;

            return base.SendAsync(request, cancellationToken);
        }
    }
}
