/*
 * Shows an update wall, which is promotional content with actions, pulled from the update-wall
 * service each time the view is navigated to. A blocking wall holds the user:
 * ShouldContinueNavigation stays false until the service raises UpdateWallCanceled. Back, an
 * executed action and a cancellation all route through Close, which navigates to the main view.
 * The cancel subscription made in the constructor is undone in Dispose.
 */
using System;
using System.Windows.Input;
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Rpc.Promotions;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Interface.Constants;
using Vpn.Client.Interface.Tracking;
using PromotionViewModelBase = Vpn.Client.Interface.ViewModels.Promotions.PromotionViewModelBase;
using IUpdateWallService = Vpn.Client.Services.UpdateWall.IUpdateWallService;

namespace Velbelor.Client.Interface.ViewModels
{
    internal sealed class UpdateWallViewModel : PromotionViewModelBase, IDisposable
    {
        private readonly IUpdateWallService _updateWallService;
        /// <summary>
        /// Set only by the cancel handler; it lets a blocking wall be left once the service
        /// withdraws it.
        /// </summary>
        private bool _promotionEnded;
        private bool _isBlocker;
        private readonly ICommand _actionCommand;

        #region Properties

        public bool IsBlocker
        {
            get => _isBlocker;
            private set => SetProperty(ref _isBlocker, value);
        }

        public ICommand ActionCommand => _actionCommand;

        #endregion

        #region Constructors

        public UpdateWallViewModel(IUpdateWallService updateWallService)
        {
            _updateWallService = Check.NotNull(updateWallService, nameof(updateWallService));

            _updateWallService.UpdateWallCanceled += UpdateWallService_OnUpdateWallCanceled;
            // Created once and returned by ActionCommand, so bindings share one instance.
            _actionCommand = new DelegateCommand<PromotionAction>(OnActionCommand);            
        }

        #endregion

        #region Methods

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            Check.NotNull(navigationContext, nameof(navigationContext));

            TrackUIViewEvent(ViewsConstants.UpdateWallView, null);

            // Content and blocker state are re-read on every navigation, so a changed wall from
            // the service is reflected when the view reappears.
            PromotionContent = _updateWallService.UpdateWall.Content;

            IsBlocker = _updateWallService.UpdateWall.IsBlocker;

        }

        /// <summary>
        /// Returns false only when the wall is a blocker and no cancellation has arrived. For
        /// example, IsBlocker true with _promotionEnded false gives false, and a non-blocking wall
        /// always gives true.
        /// </summary>
        public override bool ShouldContinueNavigation(NavigationContext navigationContext)
        {
            return !IsBlocker || _promotionEnded;
        }

        protected override void GoBack(UIEventDescription description)
        {
            TrackUIClickEvent(description);
            Close();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The flag is set before Close, so the blocker check already allows leaving when that
        /// navigation happens.
        /// </summary>
        private void UpdateWallService_OnUpdateWallCanceled(object sender, EventArgs e)
        {
            _promotionEnded = true;
            Close();
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            _updateWallService.UpdateWallCanceled -= UpdateWallService_OnUpdateWallCanceled;
        }

        #endregion

        /// <summary>
        /// The promotion action runs first, tagged with the update-wall view name, and the wall
        /// then closes to the main view.
        /// </summary>
        private void OnActionCommand(PromotionAction action)
        {
            ExecutePromoAction(action, ViewsConstants.UpdateWallView, null);
            Close();
        }

        private void Close()
        {
            NavigateTo<Views.MainView>();
        }
    }
}
