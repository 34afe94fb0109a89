// Written for the callers in 014 (no file held it): what the application has shown and the user has accepted.
using Foundation.Common.Settings;

namespace Vpn.Client.Services.ApplicationSettings
{
    public interface IApplicationSettingsService
    {
        ISetting<bool> DataConsentAccepted { get; }

        ISetting<bool> OnboardingShown { get; }

        ISetting<bool> FreeLocationsIntroductionShown { get; }
    }
}
