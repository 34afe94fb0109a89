// Written for the callers in 014 (no file held it): the client settings in the settings file. The
// data consent is one value, read here and by ApplicationSettingsService under the same key.
using Foundation.Common.Settings;
using Vpn.Client.Services.Linking;

namespace Vpn.Client.Services.Settings
{
    public sealed class SettingsService : ISettingsService
    {
        public const string DataConsentAcceptedKey = "DataConsentAccepted";

        public SettingsService(JsonSettingsStore store)
        {
            LinkingStatus = store.Setting(nameof(LinkingStatus), DeviceLinkingStatus.LoggedOut);
            UserEmailAddress = store.Setting(nameof(UserEmailAddress), string.Empty);
            FirstTimeConnection = store.Setting(nameof(FirstTimeConnection), true);
            DataConsentAccepted = store.Setting(DataConsentAcceptedKey, false);
        }

        public ISetting<DeviceLinkingStatus> LinkingStatus { get; }

        public ISetting<string> UserEmailAddress { get; }

        public ISetting<bool> FirstTimeConnection { get; }

        public ISetting<bool> DataConsentAccepted { get; }
    }
}
