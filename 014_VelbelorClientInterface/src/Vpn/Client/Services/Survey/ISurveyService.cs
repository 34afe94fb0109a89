// Written for the callers in 014 (no file held it): the survey configuration (the connection-rating questions).
using System.Threading.Tasks;
using Foundation.ServiceDiscovery.Configuration.Survey;

namespace Vpn.Client.Services.Survey
{
    public interface ISurveyService
    {
        Task<SurveyConfig> GetSurveyAsync();
    }
}
