// Written for the callers in 014 (no file held it): the survey of the "survey" configuration section
// ({"ConnectionRating": {"Id", "Question": {"Code", "Type", "Message", "Children"}}}); none
// configured reads as the empty survey.
using System.Threading.Tasks;
using Foundation.ServiceDiscovery.Configuration.Survey;
using Vpn.Client.Services.Sdk;

namespace Vpn.Client.Services.Survey
{
    public sealed class SurveyService : ISurveyService
    {
        private readonly ConfigurationSections configuration;

        public SurveyService(ConfigurationSections configuration)
        {
            this.configuration = configuration;
        }

        public async Task<SurveyConfig> GetSurveyAsync() =>
            await configuration.GetAsync<SurveyConfig>("survey").ConfigureAwait(false) ?? new SurveyConfig();
    }
}
