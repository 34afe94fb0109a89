/*
 * Opens the main view in the main window presentation region and, when the user's
 * auto-connect-on-startup setting is on, also starts a connection attempt in the background.
 * Execute does not await the background task, so navigation proceeds without waiting for the
 * connection. The background step skips connecting on a first run and on the first run after an
 * update. This strategy takes no next strategy and passes control to none.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using Velbelor.Client.Interface.Views;

using Foundation.Annotations;

using NLog;

using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.ConnectOnAppLaunch;
using Vpn.Client.Services.FirstRun;
using Vpn.Client.Services.UserSettings;

namespace Velbelor.Client.Interface.LaunchStrategy
{

  /// <summary>
  /// Дефолтная стратегия загрузки приложения.
  /// </summary>
  /// <remarks>
  /// Открывает домашнее окно.
  /// </remarks>
  public sealed class DefaultApplicationLaunchStrategy : IApplicationLaunchStrategy
  {

    #region static

    /// <summary>
    /// Logger for this class, used by ConnectAsync to record a skipped connection.
    /// </summary>
    private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

    #endregion
    #region construction

    /// <summary>
    /// Создает экземпляр <see cref="DefaultApplicationLaunchStrategy" />.
    /// </summary>    
    /// <param name="navigationService">
    /// Сервис навигации.
    /// </param>
    /// <param name="applicationSettingsService">
    /// Сервис настроек приложений.
    /// </param>
    /// <param name="firstRunService">
    /// Сервис первого запуска.
    /// </param>
    /// <param name="userSettingsService">
    /// Сервис пользовательских настроек.
    /// </param>
    /// <param name="connectOnAppStartService">
    /// Сервис подключения vpn при запуске.
    /// </param>
    public DefaultApplicationLaunchStrategy(INavigationService navigationService,
                                            IApplicationSettingsService applicationSettingsService,
                                            IFirstRunService firstRunService,
                                            IUserSettingsService userSettingsService,
                                            IConnectOnAppStartService connectOnAppStartService)
    {
      // Each dependency is null-checked here, so Execute and ConnectAsync use them without further
      // checks.
      NavigationService = Check.NotNull(navigationService, nameof(navigationService));
      ApplicationSettingsService = Check.NotNull(applicationSettingsService, nameof(applicationSettingsService));
      FirstRunService = Check.NotNull(firstRunService, nameof(firstRunService));
      UserSettingsService = Check.NotNull(userSettingsService, nameof(userSettingsService));
      ConnectOnAppStartService = Check.NotNull(connectOnAppStartService, nameof(connectOnAppStartService));
    }

    #endregion
    #region public

    public void Execute()
    {
      // The setting is read on each Execute call; when it is false, no connection is attempted and
      // only navigation happens.
      if (UserSettingsService.AutoConnectOnStartup.Value)
      {
        // The returned task is not awaited, so Execute goes straight on to navigation while
        // ConnectAsync runs on the thread pool.
        Task.Run(ConnectAsync);
      }

      // Runs whether or not auto-connect is on, so the main view opens in both cases.
      NavigationService.Navigate(NavigationConsts.RegionNames.MainWindowPresentationRegion, nameof(MainView), navigationParameters: null);
    }

    #endregion
    #region private

    private INavigationService NavigationService { get; }
    private IApplicationSettingsService ApplicationSettingsService { get; }
    private IFirstRunService FirstRunService { get; }
    private IUserSettingsService UserSettingsService { get; }
    private IConnectOnAppStartService ConnectOnAppStartService { get; }

    /// <summary>
    /// Background body started by Execute: it checks the first-run flags before calling the connect
    /// service.
    /// </summary>
    private async Task ConnectAsync()
    {
      // Either flag alone blocks the connection; for example, FirstRun false with
      // FirstRunAfterUpdate true still logs and returns without connecting.
      if (FirstRunService.FirstRun || FirstRunService.FirstRunAfterUpdate)
      {
        Log.Info(CultureInfo.InvariantCulture, "{0} was skipped on first run", nameof(ConnectOnAppStartService));
        return;
      }

      // ConfigureAwait(false) lets the continuation resume on any thread instead of the caller's
      // captured context.
      await ConnectOnAppStartService.Connect().ConfigureAwait(false);
    }

    #endregion
  }
}
