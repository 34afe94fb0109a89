/*
 * Shows the onboarding view when the OnboardingShown application setting is false, and otherwise
 * hands control to the next strategy in the chain. The setting is set to true before navigating,
 * so later runs skip onboarding while the setting stays true. When onboarding is shown, the next
 * strategy does not run on that launch.
 */
using Velbelor.Client.Interface.Views;

using Foundation.Annotations;
using Foundation.Sdk.Features;

using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Services.ApplicationSettings;

namespace Velbelor.Client.Interface.LaunchStrategy
{

  /// <summary>
  /// Стратегия загрузки приложения, отображающая вводную.
  /// </summary> 
  public sealed class OnboardingLaunchStrategy : IApplicationLaunchStrategy
  {

    #region construction

    /// <summary>
    /// Создает экземпляр <see cref="OnboardingLaunchStrategy" />.
    /// </summary>
    /// <param name="nextStrategy">
    /// Следующая стратегия.
    /// </param>
    /// <param name="navigationService">
    /// Сервис навигации.
    /// </param>
    /// <param name="applicationSettingsService">
    /// Сервис настроек приложений.
    /// </param>
    /// <param name="featureManager">
    /// Сервис фичей.
    /// </param>
    public OnboardingLaunchStrategy(IApplicationLaunchStrategy nextStrategy, INavigationService navigationService, IApplicationSettingsService applicationSettingsService, IFeatureManager featureManager)
    {
      // All dependencies are null-checked here, so Execute uses them without further checks.
      NextStrategy = Check.NotNull(nextStrategy, nameof(nextStrategy));
      NavigationService = Check.NotNull(navigationService, nameof(navigationService));
      ApplicationSettingsService = Check.NotNull(applicationSettingsService, nameof(applicationSettingsService));
      FeatureManager = Check.NotNull(featureManager, nameof(featureManager));
    }

    #endregion
    #region public

    public void Execute()
    {
      // A false setting means onboarding has not been shown yet.
      if (!ApplicationSettingsService.OnboardingShown.Value)
      {
        // Marked as shown before the view opens, so onboarding is shown once even if this launch
        // goes no further.
        ApplicationSettingsService.OnboardingShown.Value = true;
        NavigationService.Navigate(NavigationConsts.RegionNames.MainWindowPresentationRegion, nameof(OnboardingView), navigationParameters: null);
        // Returning here stops the chain for this launch.
        return;
      }

      // Reached once onboarding has been shown; later screens come from the next strategy.
      NextStrategy.Execute();
    }

    #endregion
    #region private

    private IFeatureManager FeatureManager { get; }
    private IApplicationLaunchStrategy NextStrategy { get; }
    private INavigationService NavigationService { get; }
    private IApplicationSettingsService ApplicationSettingsService { get; }

    #endregion
  }
}
