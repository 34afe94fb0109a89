/*
 * Decides at launch whether to show the free locations introduction view, and otherwise passes
 * control to the next strategy in the chain. The view is shown only when the subscription is not
 * premium, the run is the first after an update, and the FreeLocationsIntroductionShown setting is
 * still false. Before navigating, the setting is set to true, so later launches fall through to
 * the next strategy. When the view is shown, the next strategy does not run.
 */
using Foundation.Annotations;

using NLog;

using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.FirstRun;
using Vpn.Client.Services.Subscription;
using Velbelor.Client.Interface.Views;

namespace Velbelor.Client.Interface.LaunchStrategy
{

  /// <summary>
  /// Стратегия загрузки приложения, отображающая окно со вступительной информацией о бесплатных локациях.
  /// </summary>
  /// <remarks>
  /// Отображение окна происходит один раз, при первом запуске приложения после обновления, для пользователей без премиум-подписки.
  /// </remarks>
  public sealed class FreeLocationsIntroductionStrategy : IApplicationLaunchStrategy
  {

    #region static

    /// <summary>
    /// Logger for this class, used when the premium check ends the decision.
    /// </summary>
    private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

    #endregion
    #region construction

    /// <summary>
    /// Создает экземпляр <see cref="FreeLocationsIntroductionStrategy" />.
    /// </summary>
    /// <param name="nextStrategy">
    /// Следующая стратегия.
    /// </param>
    /// <param name="navigationService">
    /// Сервис навигации.
    /// </param>
    /// <param name="firstRunService">
    /// Сервис первого запуска.
    /// </param>
    /// <param name="subscriptionService">
    /// Сервис подписок.
    /// </param>
    /// <param name="applicationSettingsService">
    /// Сервис настроек приложений.
    /// </param>
    public FreeLocationsIntroductionStrategy(IApplicationLaunchStrategy nextStrategy,
                                             INavigationService navigationService,
                                             IFirstRunService firstRunService,
                                             ISubscriptionService subscriptionService,
                                             IApplicationSettingsService applicationSettingsService)
    {
      // All dependencies are null-checked here, so the decision logic reads them without further
      // checks.
      NextStrategy = Check.NotNull(nextStrategy, nameof(nextStrategy));
      NavigationService = Check.NotNull(navigationService, nameof(navigationService));
      ApplicationSettingsService = Check.NotNull(applicationSettingsService, nameof(applicationSettingsService));
      FirstRunService = Check.NotNull(firstRunService, nameof(firstRunService));
      SubscriptionService = Check.NotNull(subscriptionService, nameof(subscriptionService));
    }

    #endregion
    #region public

    /// <summary>
    /// Exposed as public read-only properties; Execute reads them through
    /// ShouldShowFreeLocationsIntroduction.
    /// </summary>
    public IFirstRunService FirstRunService { get; }
    public ISubscriptionService SubscriptionService { get; }

    /// <summary>
    /// Either navigates to the introduction and stops, or delegates to NextStrategy, never both.
    /// </summary>
    public void Execute()
    {
      if (ShouldShowFreeLocationsIntroduction())
      {
        // The flag is written before navigation, so the view counts as shown as soon as the
        // decision is made.
        ApplicationSettingsService.FreeLocationsIntroductionShown.Value = true;
        NavigationService.Navigate(NavigationConsts.RegionNames.MainWindowPresentationRegion, nameof(FreeLocationsIntroductionView), navigationParameters: null);
        // Returning here ends the chain for this launch.
        return;
      }

      // Reached for premium users, for launches other than the first after an update, and once the
      // introduction has been shown.
      NextStrategy.Execute();
    }

    #endregion
    #region private

    private IApplicationLaunchStrategy NextStrategy { get; }
    private INavigationService NavigationService { get; }
    private IApplicationSettingsService ApplicationSettingsService { get; }

    /// <summary>
    /// Checks premium status first, then the update run and the stored flag; for example, a
    /// non-premium user on the first run after an update with the flag false gets true, and the
    /// same user gets false once the flag is true.
    /// </summary>
    private bool ShouldShowFreeLocationsIntroduction()
    {
      // Premium users skip the introduction whatever the first-run state or the stored flag.
      if (SubscriptionService.SubscriptionInfo.IsPremium)
      {
        // On this path the logged value is always true.
        Log.Debug("{0}: {1}", nameof(FreeLocationsIntroductionStrategy), SubscriptionService.SubscriptionInfo.IsPremium);
        return false;
      }

      // Both conditions must hold: a fresh install without an update, or an update run after the
      // view was already shown, returns false.
      if (
        FirstRunService.FirstRunAfterUpdate && 
        !ApplicationSettingsService.FreeLocationsIntroductionShown.Value)
      {        
        return true;
      }
     
      return false;
    }

    #endregion 
 
  }
}
