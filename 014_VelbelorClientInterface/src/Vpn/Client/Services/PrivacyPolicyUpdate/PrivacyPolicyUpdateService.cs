// Written for the callers in 014 (no file held it): the dates of the "privacy_policy" configuration
// section ({"EnableDate", "EffectiveDate"}), read when the application starts (the launch step's query
// waits for it), and the date the popup was last shown (settings file).
using System;
using System.Threading.Tasks;
using Foundation.Common.Settings;
using Vpn.Client.Services.Sdk;

namespace Vpn.Client.Services.PrivacyPolicyUpdate
{
    public sealed class PrivacyPolicyUpdateService : IPrivacyPolicyUpdateService
    {
        private readonly ISetting<DateTimeOffset> lastShownDate;
        private readonly Task<PolicySection> section;
        private bool isPrivacyPolicyScreenActive;

        public PrivacyPolicyUpdateService(ConfigurationSections configuration, JsonSettingsStore store)
        {
            lastShownDate = store.Setting<DateTimeOffset>("PrivacyPolicyLastShownDate");
            section = Task.Run(() => configuration.GetAsync<PolicySection>("privacy_policy"));
        }

        public event EventHandler PrivacyPolicyScreenStateChanged;

        public bool IsPrivacyPolicyScreenActive
        {
            get => isPrivacyPolicyScreenActive;
            set
            {
                isPrivacyPolicyScreenActive = value;
                PrivacyPolicyScreenStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PrivacyPolicyUpdateInfo QueryPrivacyPolicyUpdateInfo() =>
            new PrivacyPolicyUpdateInfo
            {
                EnableDate = section.Result?.EnableDate ?? DateTimeOffset.MaxValue,
                EffectiveDate = section.Result?.EffectiveDate ?? DateTimeOffset.MinValue,
                LastShownDate = lastShownDate.Value,
            };

        public void SetPrivacyPolicyPopupShown() => lastShownDate.Value = DateTimeOffset.UtcNow;

        private sealed class PolicySection
        {
            public DateTimeOffset EnableDate { get; set; }

            public DateTimeOffset EffectiveDate { get; set; }
        }
    }
}
