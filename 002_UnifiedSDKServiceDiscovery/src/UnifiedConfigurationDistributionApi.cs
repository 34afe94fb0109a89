namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    /// <summary>
    /// Client of the unified configuration distribution API, below the backend base address:
    /// POST configuration/auth exchanges the user's access token for a configuration token,
    /// POST configuration/check (Bearer) gives the current version of each requested section and,
    /// where it changed, its value, and GET configuration/config/{name}/{version} gives one value.
    /// Each call raises OperationStarted, then OperationInvoked with the response metadata, then
    /// OperationEnded with the exception, if any.
    /// </summary>
    public class UnifiedConfigurationDistributionApi : IUnifiedConfigurationDistributionApi
    {
        internal const string AuthenticatePath = "configuration/auth";
        internal const string CheckPath = "configuration/check";
        internal const string ConfigPath = "configuration/config";

        public event EventHandler<OperationStartedEventArgs>? OperationStarted;
        public event EventHandler<OperationEndedEventArgs>? OperationEnded;
        public event EventHandler<OperationInvokedEventArgs>? OperationInvoked;

        /// <summary>
        /// A Guid tag is also the attempt ID of the operation events.
        /// </summary>
        public Task<AuthenticationToken> Authenticate(Uri baseUri, string partnerAccessToken, object? tag, CancellationToken cancellationToken)
        {
            var uri = new Uri(baseUri, AuthenticatePath);
            var parameters = new Dictionary<string, object> { ["access_token"] = partnerAccessToken };
            var attemptID = tag is Guid id ? id : Guid.NewGuid();

            return InvokeAsync("GetToken", uri, string.Empty, attemptID, tag, null, async metadata =>
            {
                var created = DateTime.UtcNow;
                var reply = await RequestHandler.PostAsync<TokenReply>(uri, parameters, metadata, null, cancellationToken).ConfigureAwait(false);
                return new AuthenticationToken(reply.AccessToken, created, created.AddSeconds(reply.ExpiresIn));
            });
        }

        public Task<ConfigurationVersions> CheckForConfigChanges(
            Uri baseUri,
            string accessToken,
            IReadOnlyList<SectionKey> sectionKeys,
            IDictionary<string, object> parameters,
            CancellationToken cancellationToken,
            ServiceDiscoveryOperationContext? operationContext = null)
        {
            var uri = new Uri(baseUri, CheckPath);
            // A section asked for the first time has no version yet and is sent with an empty one.
            var request = new Dictionary<string, object>
            {
                ["sections"] = sectionKeys.ToDictionary(x => x.SectionName, x => (object)(x.Version ?? string.Empty)),
                ["parameters"] = parameters,
            };
            var attemptID = Guid.NewGuid();

            return InvokeAsync("CheckForConfigChanges", uri, RequestStringGenerator.GetRequestString(request), attemptID, attemptID, operationContext,
                metadata => RequestHandler.PostAsync<ConfigurationVersions>(uri, request, metadata, accessToken, cancellationToken));
        }

        public Task<string> GetConfig(
            Uri baseUri,
            ConfigurationVersionItem item,
            CancellationToken cancellationToken,
            ServiceDiscoveryOperationContext? operationContext = null)
        {
            var uri = new Uri(baseUri, $"{ConfigPath}/{Uri.EscapeDataString(item.Key)}/{Uri.EscapeDataString(item.Version)}");
            var attemptID = Guid.NewGuid();

            return InvokeAsync("GetConfig", uri, item.Key + ":" + item.Version, attemptID, attemptID, operationContext,
                metadata => RequestHandler.GetAsync(uri, metadata, null, cancellationToken));
        }

        /// <summary>
        /// Checks the sections and fetches the value of each one the check did not carry.
        /// </summary>
        public async Task<ConfigurationRetrievalResult> QuerySectionsAsync(
            Uri baseUri,
            IReadOnlyList<SectionKey> sectionKeys,
            string accessToken,
            IDictionary<string, object> parameters,
            CancellationToken cancellationToken,
            ServiceDiscoveryOperationContext? operationContext = null)
        {
            var versions = await this.CheckForConfigChanges(baseUri, accessToken, sectionKeys, parameters, cancellationToken, operationContext).ConfigureAwait(false);

            var sections = new List<ConfigurationSection>();
            foreach (var item in versions.Items)
            {
                var value = item.Error == ConfigurationSectionError.None && item.Config == null
                    ? await this.GetConfig(baseUri, item, cancellationToken, operationContext).ConfigureAwait(false)
                    : item.Config;
                sections.Add(new ConfigurationSection(new SectionKey(item.Key, item.Version, item.IDs), value!, item.Error));
            }

            return new ConfigurationRetrievalResult(sections, TimeSpan.FromSeconds(versions.TtlSeconds), versions.Revision);
        }

        private async Task<T> InvokeAsync<T>(
            string operationName,
            Uri uri,
            string apiContent,
            Guid attemptID,
            object? tag,
            ServiceDiscoveryOperationContext? operationContext,
            Func<ResponseMetadata, Task<T>> request)
        {
            var metadata = new ResponseMetadata { RequestUri = uri };
            this.OperationStarted?.Invoke(this, new OperationStartedEventArgs(attemptID, operationName, apiContent, uri, operationContext!));

            var watch = Stopwatch.StartNew();
            try
            {
                return await request(metadata).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                metadata.Exception = ex;
                metadata.Properties[ResponseMetadataPropertyKeys.Details] = ex.Message;
                throw;
            }
            finally
            {
                metadata.Duration = watch.Elapsed;
                this.OperationInvoked?.Invoke(this, new OperationInvokedEventArgs
                {
                    OperationName = operationName,
                    Resource = uri.AbsolutePath,
                    Metadata = metadata,
                    Tag = tag,
                    OperationContext = operationContext,
                });
                this.OperationEnded?.Invoke(this, new OperationEndedEventArgs(attemptID, operationName, apiContent, metadata.Exception!, operationContext!));
            }
        }

        /// <summary>
        /// Answer of configuration/check: the sections and how many seconds the answer holds.
        /// </summary>
        public sealed class ConfigurationVersions
        {
            [JsonProperty("sections")]
            public IReadOnlyList<ConfigurationVersionItem> Items { get; internal set; } = new List<ConfigurationVersionItem>();

            [JsonProperty("ttl")]
            public int TtlSeconds { get; internal set; }

            [JsonProperty("revision")]
            public string Revision { get; internal set; } = string.Empty;
        }

        /// <summary>
        /// One section of a check: its current version and IDs, its error, and its value when the
        /// check carries it (the raw JSON of the value).
        /// </summary>
        public sealed class ConfigurationVersionItem
        {
            [JsonProperty("name")]
            public string Key { get; internal set; } = string.Empty;

            [JsonProperty("version")]
            public string Version { get; internal set; } = string.Empty;

            [JsonProperty("ids")]
            public IReadOnlyList<string>? IDs { get; internal set; }

            [JsonProperty("error")]
            internal string? RawError { get; set; }

            /// <summary>
            /// An error name this client does not know reads as InvalidBackendResponse.
            /// </summary>
            public ConfigurationSectionError Error => this.RawError == null
                ? ConfigurationSectionError.None
                : Enum.TryParse(this.RawError, true, out ConfigurationSectionError error) && Enum.IsDefined(error)
                    ? error
                    : ConfigurationSectionError.InvalidBackendResponse;

            [JsonProperty("config")]
            [JsonConverter(typeof(ObjectAsStringJsonConverter))]
            public string? Config { get; internal set; }
        }

        private sealed class TokenReply
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; } = string.Empty;

            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }
        }
    }
}
