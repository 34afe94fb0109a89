// Written for the callers in 014 (no file held it): the "support" configuration section
// ({"Email", "AccountChatURL"}), read when the application starts: mail to support opens the mail
// program with the address; the chat address is handed to the support screen.
using System;
using System.Threading.Tasks;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.Sdk;

namespace Vpn.Client.Services.Support
{
    public sealed class SupportService : ISupportService
    {
        private readonly IBrowserService browserService;
        private SupportSection section;

        public SupportService(ConfigurationSections configuration, IBrowserService browserService)
        {
            this.browserService = browserService;
            Task.Run(async () => section = await configuration.GetAsync<SupportSection>("support").ConfigureAwait(false));
        }

        public void SendEmail()
        {
            if (!string.IsNullOrEmpty(section?.Email))
            {
                browserService.OpenUrl(new Uri("mailto:" + section.Email));
            }
        }

        public SupportChatConfig QuerySupportChatConfig() =>
            section?.AccountChatURL == null ? null : new SupportChatConfig { AccountChatURL = section.AccountChatURL };

        private sealed class SupportSection
        {
            public string Email { get; set; }

            public Uri AccountChatURL { get; set; }
        }
    }
}
