// Written for the callers in 014 (no file held it): what the application has shown and the user has
// accepted, in the settings file.
using Foundation.Common.Settings;
using Vpn.Client.Services.Settings;

namespace Vpn.Client.Services.ApplicationSettings
{
    public sealed class ApplicationSettingsService : IApplicationSettingsService
    {
        public ApplicationSettingsService(JsonSettingsStore store)
        {
            DataConsentAccepted = store.Setting(SettingsService.DataConsentAcceptedKey, false);
            OnboardingShown = store.Setting(nameof(OnboardingShown), false);
            FreeLocationsIntroductionShown = store.Setting(nameof(FreeLocationsIntroductionShown), false);
        }

        public ISetting<bool> DataConsentAccepted { get; }

        public ISetting<bool> OnboardingShown { get; }

        public ISetting<bool> FreeLocationsIntroductionShown { get; }
    }
}
