/*
 * Shows existing users the updated privacy policy and lets them accept it or read it. Accepting
 * records that the popup was shown and then runs the launch strategy. The other command opens the
 * policy link in the browser. Both commands log the click first. While this screen is navigated
 * to, the shared privacy policy service reports it as active; leaving the screen clears that flag.
 */
using Velbelor.Client.Interface.LaunchStrategy;
using Velbelor.Client.Interface.Services;
using Foundation.Annotations;
using Prism.Commands;
using Prism.Regions;
using System.Windows.Input;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.PrivacyPolicyUpdate;

namespace Velbelor.Client.Interface.ViewModels
{
    internal sealed class PrivacyPolicyUpdateViewModel : ClientViewModelBase
    {
        private readonly IApplicationLaunchStrategy _applicationLaunchStrategy;
        private readonly IExternalLinkCatalog _externalLinkCatalog;
        private readonly IPrivacyPolicyUpdateService _privacyPolicyUpdateService;
        public PrivacyPolicyUpdateViewModel(IApplicationLaunchStrategy applicationLaunchStrategy, IPrivacyPolicyUpdateService privacyPolicyUpdateService, IExternalLinkCatalog externalLinkCatalog)
        {
            _applicationLaunchStrategy = Check.NotNull(applicationLaunchStrategy, nameof(applicationLaunchStrategy));
            _privacyPolicyUpdateService = Check.NotNull(privacyPolicyUpdateService, nameof(privacyPolicyUpdateService));
            _externalLinkCatalog = Check.NotNull(externalLinkCatalog, nameof(externalLinkCatalog));
        }
        /// <summary>
        /// Each read of this property builds a new command. The popup is marked as shown before the
        /// launch strategy runs, so that state is already recorded when launching continues.
        /// </summary>
        public ICommand AcceptCommand => new DelegateCommand<UIEventDescription>(a =>
        {
            TrackUIClickEvent(a);
            _privacyPolicyUpdateService.SetPrivacyPolicyPopupShown();
            _applicationLaunchStrategy.Execute();
        });
        public ICommand PrivacyPolicyCommand => new DelegateCommand<UIEventDescription>(a =>
        {
            TrackUIClickEvent(a);
            BrowserService.OpenUrl(_externalLinkCatalog.PrivacyPolicyUri);
        });
        private IApplicationLaunchStrategy ApplicationLaunchStrategy => _applicationLaunchStrategy;
        private IExternalLinkCatalog ExternalLinkCatalog => _externalLinkCatalog;
        private IPrivacyPolicyUpdateService PrivacyPolicyUpdateService => _privacyPolicyUpdateService;
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));
            // The active flag is set before the base navigation handler runs.
            _privacyPolicyUpdateService.IsPrivacyPolicyScreenActive = true;
            base.OnNavigatedTo(navigationContext);
            // The view event's detail comes from the navigation parameter under the stack-trace
            // key. A non-string value there makes the cast throw.
            Notes = (string)navigationContext.Parameters[KnownParameterKeys.StackTrace];
            TrackUIViewEvent("OldUserPrivacyPolicyView", Notes);
        }
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Clears the flag set on arrival, so the service no longer reports the screen as
            // active.
            _privacyPolicyUpdateService.IsPrivacyPolicyScreenActive = false;
            base.OnNavigatedFrom(navigationContext);
        }
    }
}
