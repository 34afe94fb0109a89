/*
 * Builds web requests for update URLs and identifies the client in them. Each call to Create adds
 * a fixed set of query arguments to any non-file URI: product version, channel, the rerun flag, OS
 * version and device hash. HTTP requests also get a user agent header. That header is built on
 * first use from the OS major.minor version and the product's three-part version, then cached. The
 * rerun flag is read from its value provider on every call, so a changed value shows up in the
 * next request.
 */
using System;
using System.Net;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Extensions;
using Foundation.Sdk;

namespace Foundation.Update
{
    internal sealed class UpdateRequestFactory : IUpdateRequestFactory
    {
        private readonly IProductInstance _productInstance;
        private readonly IValueProvider<Bool> _shouldRerunOnceProvider;
        private readonly Lazy<String> _userAgent;

        private static readonly Version OsVersion = Environment.OSVersion.Version;

        public UpdateRequestFactory(IProductInstance productInstance, IValueProviderCatalog valueProviderCatalog)
        {
            _productInstance = Check.NotNull(productInstance, nameof( productInstance ));
            _shouldRerunOnceProvider =
                Check.NotNull(valueProviderCatalog, nameof( valueProviderCatalog )).Get("SHOULD_RERUN", Bool.False);

            // Built lazily so the product version is only read when the first request or UserAgent
            // access needs it, not during construction.
            _userAgent = new Lazy<string>(CreateUserAgent);
        }

        public String UserAgent => _userAgent.Value;

        public WebRequest Create(Uri url)
        {
            Check.NotNull(url, nameof( url ));

            var request = WebRequest.Create(AddParameters(url));

            // Only HTTP requests carry a user agent, so file and other request types are returned
            // unchanged.
            if (request is HttpWebRequest httpWebRequest) httpWebRequest.UserAgent = _userAgent.Value;

            return request;
        }

        private String CreateUserAgent()
        {
            var osVersion = OsVersion.ToString(2);

            var updateVersion = _productInstance.Version.ToString(3);
            return $"UpdateClient/{osVersion} (V{updateVersion})";
        }

        private Uri AddParameters(Uri uri)
        {
            // File URIs keep their original form and get no query arguments.
            if (uri.IsFile) return uri;

            var builder = new UriBuilder(uri);

            if (builder.Uri.IsDefaultPort) builder.Port = -1; // reset to default as 80/443

            builder.AddQueryArgument("p", _productInstance.Version);
            builder.AddQueryArgument("x", 0);
            builder.AddQueryArgument("a", string.Empty);
            builder.AddQueryArgument("c", _productInstance.Channel.Value);
            // The provider value is converted to bool and sent as 1 or 0.
            builder.AddQueryArgument("r", (bool)_shouldRerunOnceProvider.Value ? 1 : 0);
            builder.AddQueryArgument("o", 1);
            builder.AddQueryArgument("os", OsVersion.ToString(3));
            builder.AddQueryArgument("u", _productInstance.DeviceHash.Value);
            return builder.Uri;
        }
    }
}
