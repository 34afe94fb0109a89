using System;

using Velbelor.Client.Interface.Views;

using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Rpc.Update;

using Vpn.Client.Infrastructure.Initialization;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Services.UpdateWall;

namespace Velbelor.Client.Interface.Services
{

  /// <summary>
  /// Представитель для стены обновлений. 
  /// </summary>
  public sealed class UpdateWallPresenter : IDisposable, IInitializable
  {

    #region dependency

    /// <summary>
    /// Сервис обновлений.
    /// </summary>

    private readonly IUpdateWallService updateWallService;

    /// <summary>
    /// Сервис навигации.
    /// </summary>

    private readonly INavigationService navigationService;

    #endregion

    #region construction

    /// <summary>
    /// Создает экземпляр <see cref="UpdateWallPresenter" />.
    /// </summary>
    /// <param name="updateWallService">Сервис обновлений.</param>
    /// <param name="navigationService">Сервис навигации.</param>  
    public UpdateWallPresenter(IUpdateWallService updateWallService, INavigationService navigationService)
    {
      // Both dependencies are required up front, so a missing one fails at construction rather
      // than when the first update wall request arrives.
      this.updateWallService = Check.NotNull(updateWallService, nameof(updateWallService));
      this.navigationService = Check.NotNull(navigationService, nameof(navigationService));
    }

    #endregion
    #region public

    /// <summary>
    /// Подписывается на события.
    /// </summary>
    public void Initialize() =>
      updateWallService.UpdateWallRequested += UpdateWallServiceOnUpdateWallRequested;

    #endregion
    #region IDisposable

    /// <summary>
    /// Отписывается от событий.
    /// </summary>
    public void Dispose() =>
      updateWallService.UpdateWallRequested -= UpdateWallServiceOnUpdateWallRequested;

    #endregion
    #region private

    /// <summary>
    /// Обработчик запроса отображения стены обновлений.
    /// </summary>       
    private void UpdateWallServiceOnUpdateWallRequested(object sender, ValueEventArgs<UpdateWall> e) =>
      OnUpdateWallRequested(e.Value);

    /// <summary>
    /// Обработчик запроса отображения стены обновлений.
    /// </summary>    
    private void OnUpdateWallRequested(UpdateWall wall)
    {
      // A null wall is rejected even though its contents are not used here; the view is opened
      // without parameters, so the wall itself is not passed to it.
      Check.NotNull(wall, nameof(wall));
      // Navigation replaces whatever the main presentation region currently shows, which can
      // interrupt any launch screen opened by the launch strategies.
      navigationService.Navigate(NavigationConsts.RegionNames.MainWindowPresentationRegion, nameof(UpdateWallView), navigationParameters: null);
    }

    #endregion
  }
}
