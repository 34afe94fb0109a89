// Written for the callers in 014 (no file held it): where a free user stands with the daily traffic limit. The code
// names the reached limit both Reached and LimitReached: one state under two names.
namespace Vpn.Client.Services.Bandwidth
{
    public enum BandwidthLimitState
    {
        OptIn,
        Reached,
        LimitReached = Reached,
        UpgradeWarning,
        UpgradeBonusExpired,
        UpgradeBonusEnabled,
        RestoreConnectionLimitReachedNotification,
        Fifty,
        Eighty,
        OneHundred
    }
}
