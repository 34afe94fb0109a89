using Velbelor.Client.Interface.Views;

using Foundation.Annotations;

using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Services.ApplicationSettings;

namespace Velbelor.Client.Interface.LaunchStrategy
{

  /// <summary>
  /// Стратегия загрузки приложения, отображающая окно согласия на обработку данных.
  /// </summary>
  public sealed class DataConsentLaunchStrategy : IApplicationLaunchStrategy
  {

    #region construction

    /// <summary>
    /// Создает экземпляр <see cref="DataConsentLaunchStrategy" />.
    /// </summary>
    /// <param name="nextStrategy">
    /// Следующая стратегия.
    /// </param>
    /// <param name="navigationService">
    /// Сервис навигации, необходимый для перехода на окно согласия на обработку данных.
    /// </param>
    /// <param name="applicationSettingsService">
    /// Сервис настроек приложений.
    /// </param>
    public DataConsentLaunchStrategy(IApplicationLaunchStrategy nextStrategy, INavigationService navigationService, IApplicationSettingsService applicationSettingsService)
    {
      // The next strategy is the rest of the launch chain; it runs only once consent has been
      // given.
      NextStrategy = Check.NotNull(nextStrategy, nameof(nextStrategy));
      NavigationService = Check.NotNull(navigationService, nameof(navigationService));
      ApplicationSettingsService = Check.NotNull(applicationSettingsService, nameof(applicationSettingsService));
    }

    #endregion
    #region public

    public void Execute() 
    {
      // Until consent is accepted, every launch stops here and the later strategies never run.
      // Nothing in this class sets the flag, so the consent view is expected to record acceptance.
      if (!ApplicationSettingsService.DataConsentAccepted.Value)
      {
        NavigationService.Navigate(NavigationConsts.RegionNames.MainWindowPresentationRegion, nameof(DataConsentView), navigationParameters: null);
        // Returning without calling the next strategy keeps onboarding, the introduction and
        // auto-connect from starting before consent.
        return;
      }

      NextStrategy.Execute();
    }

    #endregion
    #region private

    private IApplicationLaunchStrategy NextStrategy { get; }
    private INavigationService NavigationService { get; }
    private IApplicationSettingsService ApplicationSettingsService { get; }

    #endregion
  }
}
