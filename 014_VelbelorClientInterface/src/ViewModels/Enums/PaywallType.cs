/*
 * Paywall variants, each member pinned to an explicit value from zero to four.
 */
namespace Velbelor.Client.Interface.ViewModels.Enums
{
    internal enum PaywallType
    {
        General = 0,
        Location = 1,
        Bandwidth = 2,
        TrialIsOver = 3,
        PremiumIsOver=4
    }

}
