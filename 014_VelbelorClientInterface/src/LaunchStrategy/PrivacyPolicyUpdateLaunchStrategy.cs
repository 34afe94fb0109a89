namespace Velbelor.Client.Interface.LaunchStrategy;

using System;
using Foundation.Annotations;
using Prism.Regions;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Views;
using Vpn.Client.Services.FirstRun;
using Vpn.Client.Services.PrivacyPolicyUpdate;

/// <summary>Privacy policy update launch strategy.</summary>
public sealed class PrivacyPolicyUpdateLaunchStrategy : IApplicationLaunchStrategy
{
    private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>Constructor.</summary>
    /// <param name="nextStrategy">Next strategy.</param>
    /// <param name="firstRunService">First run service.</param>
    /// <param name="navigationService">Navigation service.</param>
    /// <param name="privacyPolicyUpdateService">Privacy policy update service.</param>
    public PrivacyPolicyUpdateLaunchStrategy(
        IApplicationLaunchStrategy nextStrategy, 
        IFirstRunService firstRunService, 
        INavigationService navigationService, 
        IPrivacyPolicyUpdateService privacyPolicyUpdateService)
    {
        NextStrategy = Check.NotNull(nextStrategy, nameof(nextStrategy));
        NavigationService = Check.NotNull(navigationService, nameof(navigationService));
        FirstRunService = Check.NotNull(firstRunService, nameof(firstRunService));
        PrivacyPolicyUpdateService = Check.NotNull(privacyPolicyUpdateService, nameof(privacyPolicyUpdateService));
    }

    private IApplicationLaunchStrategy NextStrategy { get; }

    private INavigationService NavigationService { get; }

    private IPrivacyPolicyUpdateService PrivacyPolicyUpdateService { get; }

    private IFirstRunService FirstRunService { get; }

    /// <summary>Executes the start sequence.</summary>
    public void Execute()
    {
        // All three paths end either in the popup or in exactly one call to the next strategy.
        bool nextStrategyStarted = false;
        try
        {
            // The query runs before the first-run check, so a failing query skips the first-run
            // bookkeeping and falls through to the catch, which still runs the next strategy.
            PrivacyPolicyUpdateInfo privacyPolicyUpdateInfo = PrivacyPolicyUpdateService.QueryPrivacyPolicyUpdateInfo();
            if (FirstRunService.FirstRun)
            {
                // On first run the popup is marked as shown, so a fresh install never sees the
                // notice for a policy already in force.
                PrivacyPolicyUpdateService.SetPrivacyPolicyPopupShown();
                
                // Just continue execution normally
                nextStrategyStarted = true;
                NextStrategy.Execute();
            }
            // the notification should appear after the enable date, but before the effective date, if the notification not already shown (last shown date is older than enable date)
            else if (DateTimeOffset.UtcNow > privacyPolicyUpdateInfo.EnableDate && 
                     DateTimeOffset.UtcNow < privacyPolicyUpdateInfo.EffectiveDate &&
                     privacyPolicyUpdateInfo.LastShownDate < privacyPolicyUpdateInfo.EnableDate)
            {
                // The chain stops here: the next strategy is not executed, so whatever follows
                // must be started from the popup's own flow.
                NavigationService.Navigate(RegionName.Popup, nameof(PrivacyPolicyUpdateView), parameters: null);
            }
            else
            {
                nextStrategyStarted = true;
                NextStrategy.Execute();
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged; if the next strategy has not started yet, startup continues
            // with it rather than leaving the app without a window.
            Logger.Error(ex, nameof(Execute));
            if (!nextStrategyStarted)
            {
                NextStrategy.Execute();
            }
        }
    }
}
