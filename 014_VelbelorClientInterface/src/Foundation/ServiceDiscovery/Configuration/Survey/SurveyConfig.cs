// Written for the callers in 014 (no file held it): the survey configuration section.
namespace Foundation.ServiceDiscovery.Configuration.Survey
{
    public class SurveyConfig
    {
        public ConnectionRating ConnectionRating { get; set; } = ConnectionRating.Empty;
    }
}
