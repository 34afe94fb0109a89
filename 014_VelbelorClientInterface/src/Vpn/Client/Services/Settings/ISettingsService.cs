// Written for the callers in 014 (no file held it): the client settings every screen reads (ClientViewModelBase.SettingsService).
using Foundation.Common.Settings;
using Vpn.Client.Services.Linking;

namespace Vpn.Client.Services.Settings
{
    public interface ISettingsService
    {
        ISetting<DeviceLinkingStatus> LinkingStatus { get; }

        ISetting<string> UserEmailAddress { get; }

        ISetting<bool> FirstTimeConnection { get; }

        ISetting<bool> DataConsentAccepted { get; }
    }
}
