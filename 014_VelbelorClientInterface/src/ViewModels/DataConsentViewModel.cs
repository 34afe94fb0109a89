/*
 * Backs a consent screen that must be accepted before the app continues its launch. Navigating
 * here sets the privacy-policy update service's screen-active flag and records a view event. The
 * accept command records the click, stores consent in settings, clears that flag and runs the
 * launch strategy. The privacy-policy command records the click and opens the policy link in the
 * browser.
 */
using System.Windows.Input;
using Velbelor.Client.Interface.LaunchStrategy;
using Velbelor.Client.Interface.Services;
using Velbelor.Client.Interface.Views;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Infrastructure;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.PrivacyPolicyUpdate;

namespace Velbelor.Client.Interface.ViewModels
{
	internal class DataConsentViewModel : ClientViewModelBase
	{
		private readonly IBrowserService _browserService;

		private readonly IExternalLinkCatalog _externalLinkCatalog;

		private IPrivacyPolicyUpdateService _privacyPolicyUpdateService;

		private IApplicationLaunchStrategy _appLaunchStrategy;

		public ICommand AcceptCommand
		{
			get
			{
				// Each read of this property builds a new command object.
				return new DelegateCommand<UIEventDescription>(delegate(UIEventDescription a)
				{
					TrackUIClickEvent(a, null);
					base.SettingsService.DataConsentAccepted.Value = true;
					// Clears the flag set in OnNavigatedTo, so it stays true only while the screen
					// is showing and consent is still pending.
					_privacyPolicyUpdateService.IsPrivacyPolicyScreenActive = false;
					AppLaunchStrategy.Execute();
				});
			}
		}

		public ICommand PrivacyPolicyCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(delegate(UIEventDescription a)
				{
					TrackUIClickEvent(a, null);
					_browserService.OpenUrl(_externalLinkCatalog.PrivacyPolicyUri);
				});
			}
		}

		/// <summary>
		/// Unity fills this after construction, so it is null until injection; AcceptCommand calls
		/// Execute on it without a check.
		/// </summary>
		[Dependency]
		internal IApplicationLaunchStrategy AppLaunchStrategy
		{
			get
			{
				return _appLaunchStrategy;
			}
			set
			{
				_appLaunchStrategy = value;
			}
		}

		public DataConsentViewModel(IBrowserService browserService, IExternalLinkCatalog externalLinkCatalog, IPrivacyPolicyUpdateService privacyPolicyUpdateService)
		{
			_browserService = browserService;
			_externalLinkCatalog = externalLinkCatalog;
			_privacyPolicyUpdateService = privacyPolicyUpdateService;
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			// The flag is raised before base navigation handling and the view tracking run.
			_privacyPolicyUpdateService.IsPrivacyPolicyScreenActive = true;
			base.OnNavigatedTo(navigationContext);
			TrackUIViewEvent(UIViews.DataConsentView.ToString(), null);
		}
	}
}
