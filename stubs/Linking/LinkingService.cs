// Stand-in for the device-linking backend of the Velbelor client (014), which is in no file (it mails
// a sign-in link and links the device when the link is followed): "mailing" the link keeps the
// e-mail and makes the status Pending (waiting for the link), as that service answers; the device is
// unlinked on request, in the client settings. Nothing here follows a link. Compiled into
// Velbelor.Client.Interface (the other part of LinkingService holds its navigation key).
using System;
using System.Threading.Tasks;
using NLog;
using Vpn.Client.Services.Settings;

namespace Vpn.Client.Services.Linking
{
    public partial class LinkingService : ILinkingService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly ISettingsService settings;

        public LinkingService(ISettingsService settings)
        {
            this.settings = settings;
        }

        public Task LinkDevice(string email, Action<string> onError)
        {
            Logger.Info("Mailing the sign-in link to {0}.", email);
            settings.UserEmailAddress.Value = email;
            settings.LinkingStatus.Value = DeviceLinkingStatus.Pending;
            return Task.CompletedTask;
        }

        public Task UnlinkDevice()
        {
            Logger.Info("Unlinking this device.");
            settings.LinkingStatus.Value = DeviceLinkingStatus.Unlinked;
            return Task.CompletedTask;
        }
    }
}
