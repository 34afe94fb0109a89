// Written for the callers in 014 (no file held it).
using System;

namespace Vpn.Client.Services.PrivacyPolicyUpdate
{
    public class PrivacyPolicyUpdateInfo
    {
        public DateTimeOffset EnableDate { get; init; }

        public DateTimeOffset EffectiveDate { get; init; }

        public DateTimeOffset LastShownDate { get; init; }
    }
}
