// Written for the callers in 014 (no file held it): the privacy-policy update popup: its dates, whether it was shown,
// and whether a privacy screen is open now (the tray menu hides meanwhile).
using System;

namespace Vpn.Client.Services.PrivacyPolicyUpdate
{
    public interface IPrivacyPolicyUpdateService
    {
        bool IsPrivacyPolicyScreenActive { get; set; }

        event EventHandler PrivacyPolicyScreenStateChanged;

        PrivacyPolicyUpdateInfo QueryPrivacyPolicyUpdateInfo();

        void SetPrivacyPolicyPopupShown();
    }
}
