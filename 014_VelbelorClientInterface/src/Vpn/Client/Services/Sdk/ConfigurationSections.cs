// Written for the client's services (no file held it): the configuration values of the client (free
// and quick locations, survey, support chat, update wall, privacy-policy dates) are sections of the
// configuration distribution server, read through UnifiedSDK.ServiceDiscovery. Its address is the
// ConfigurationUri of the settings file; the client signs in there with its backend access token.
// Without an address, or when the server fails, a section reads as absent (null); QueryAsync tells
// these apart from an absent section and gives how long the server's answer holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Settings;
using Newtonsoft.Json;
using NLog;
using UnifiedSDK.ServiceDiscovery;

namespace Vpn.Client.Services.Sdk
{
    public sealed class ConfigurationSections
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly VpnSession session;
        private readonly ISetting<string> configurationUri;
        private readonly UnifiedConfigurationDistributionApi api = new UnifiedConfigurationDistributionApi();
        private AuthenticationToken token;

        public ConfigurationSections(VpnSession session, JsonSettingsStore store)
        {
            this.session = session;
            configurationUri = store.Setting<string>("ConfigurationUri");
        }

        public async Task<T> GetAsync<T>(string sectionName)
            where T : class =>
            (await QueryAsync<T>(sectionName).ConfigureAwait(false))?.Value;

        /// <summary>
        /// The section (null: absent) with the time the server's answer holds; null when no answer.
        /// </summary>
        public async Task<(T Value, TimeSpan Ttl)?> QueryAsync<T>(string sectionName)
            where T : class
        {
            if (string.IsNullOrEmpty(configurationUri.Value))
            {
                return null;
            }

            try
            {
                var baseUri = new Uri(configurationUri.Value);

                if (token == null || token.ExpirationTimeUtc <= DateTime.UtcNow)
                {
                    token = await api.Authenticate(baseUri, await session.GetAccessTokenAsync().ConfigureAwait(false), null, CancellationToken.None).ConfigureAwait(false);
                }

                var result = await api.QuerySectionsAsync(
                    baseUri,
                    new[] { new SectionKey(sectionName, null) },
                    token.AccessToken,
                    new Dictionary<string, object>(),
                    CancellationToken.None).ConfigureAwait(false);
                var section = result.Sections.FirstOrDefault(s => s.Key.SectionName == sectionName);

                var value = section != null && section.Error == ConfigurationSectionError.None
                    ? JsonConvert.DeserializeObject<T>(section.Value)
                    : null;
                return (value, result.Ttl);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot read the configuration section {0}.", sectionName);
                return null;
            }
        }
    }
}
