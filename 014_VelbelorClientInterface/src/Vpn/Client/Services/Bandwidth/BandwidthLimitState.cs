// Written for the callers in 014 (no file held it): where a free user stands with the daily traffic limit. The code
// names the reached limit Reached, LimitReached and OneHundred: one state under three names.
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
        OneHundred = LimitReached
    }
}
