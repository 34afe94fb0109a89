namespace Velbelor.Client.Interface.ViewModels.Settings
{
	using Velbelor.Client.Interface.Services;
	using Velbelor.Client.Interface.Views.Settings;
	using Foundation.Annotations;
	using Foundation.Common.Data;
	using Foundation.Sdk;
	using Prism.Commands;
	using System;
	using System.Globalization;
	using System.Windows.Input;
	using Unity;
	using Vpn.Client.Interface.Common;
	using Vpn.Client.Interface.Services;
	using Vpn.Client.Interface.Tracking;
	using Vpn.Client.Interface.ViewModels;
	using Vpn.Client.Services.Support;
	using Vpn.Client.Services.UserSettings;

	/// <summary>
	/// View model of the general settings page.
	/// </summary>
	public sealed class GeneralSettingsViewModel : ClientViewModelBase, ISettingsTabItemViewModel
	{
		private readonly IExternalLinkCatalog linkCatalog;
		private readonly IUserSettingsService userSettingsService;
		private readonly IProductInstance productInstance;
		/// <summary>
		/// Unity sets this field through the [Dependency] property after the constructor has run.
		/// It is null inside the constructor.
		/// </summary>
		private ISupportService supportService;
		private readonly string header;

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneralSettingsViewModel"/> class.
		/// </summary>
		/// <param name="linkCatalog">The catalog used to retrieve documentation links.</param>
		/// <param name="userSettingsService">The service used to access the user settings.</param>
		/// <param name="productInstance">The running product instance.</param>
		public GeneralSettingsViewModel(
			IExternalLinkCatalog linkCatalog,
			IUserSettingsService userSettingsService,
			IProductInstance productInstance)
		{
			this.linkCatalog = Check.NotNull(linkCatalog, nameof(linkCatalog));
			this.userSettingsService = Check.NotNull(userSettingsService, nameof(userSettingsService));
			this.productInstance = Check.NotNull(productInstance, nameof(productInstance));
			this.header = LocalizedResources.Settings_GeneralSettings;
		}

		/// <summary>
		/// Gets the version of the application.
		/// </summary>
		/// <value>
		/// The version of the application.
		/// </value>
		public string Version
		{
			get
			{
				return this.productInstance.Version.Build == 99
					? string.Format(CultureInfo.InvariantCulture, "{0} ({1})", this.productInstance.Version, this.productInstance.Release)
					: this.productInstance.Version.ToString();
			}
		}

		/// <summary>
		/// Provides access to the Support service.
		/// </summary>
		[Dependency]
		internal ISupportService SupportService
		{
			get { return this.supportService; }
			set { this.supportService = value; }
		}

		/// <summary>
		/// Gets the command to be invoked when the "VPN feature" link is clicked.
		/// </summary>
		public ICommand VpnFeaturesCommand => new DelegateCommand<UIEventDescription>((uiEvent) =>
		{
			this.AnalyticsService.ScreenView(VelbelorUIActionConstants.OpenVPNFeature);
			this.TrackUIClickEvent(uiEvent);

			// The empty string is passed as the navigation argument to NavigateTo.
			this.NavigateTo<SpecialFeaturesView>(string.Empty);
		});

		/// <summary>
		/// Gets the command to be invoked when the "Show Terms of Service" link is clicked.
		/// </summary>
		public ICommand ShowTermsOfServiceCommand => new DelegateCommand<UIEventDescription>((uiEvent) =>
		{
			this.AnalyticsService.ScreenView(VelbelorUIActionConstants.ShowTermsOfService);
			this.TrackUIClickEvent(uiEvent);

			this.BrowserService.OpenUrl(this.linkCatalog.TermsOfServiceUri);
		});

		/// <summary>
		/// Gets the command to be invoked when the "Show Privacy Policy" link is clicked.
		/// </summary>
		public ICommand ShowPrivacyPolicyCommand => new DelegateCommand<UIEventDescription>((uiEvent) =>
		{
			this.AnalyticsService.ScreenView(VelbelorUIActionConstants.ShowPrivacyPolicy);
			this.TrackUIClickEvent(uiEvent);

			this.BrowserService.OpenUrl(this.linkCatalog.PrivacyPolicyUri);
		});

		/// <summary>
		/// Gets or sets a value indicating whether VPN shoud always be on or not.
		/// </summary>
		/// <value>
		/// <c>true</c> if VPN shoud always be on; otherwise, <c>false</c>.
		/// </value>
		public bool AlwaysOnVpn
		{
			// Always-on VPN is reported as on only when automatic reconnect and connect-on-startup
			// are both on. If only one of them is set, the switch shows off.
			get => this.userSettingsService.ReconnectAutomatically.Value && this.userSettingsService.AutoConnectOnStartup.Value;
			set 
			{ 
				// Both underlying settings are written with the same value, so that after any
				// change the getter agrees with what was set.
				this.userSettingsService.ReconnectAutomatically.Value = value;
				this.userSettingsService.AutoConnectOnStartup.Value = value;
				this.NotifyUiSwitchClickEvents(VelbelorUIActionConstants.ActivateAlwaysOnVpn, value); 
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to run app when windows launches or not.
		/// </summary>
		/// <value>
		/// <c>true</c> if it should run on windows launch; otherwise, <c>false</c>.
		/// </value>
		public bool RunOnWindowsLaunch
		{
			// This setting is stored as soon as it is set, with no apply step. Every change is
			// reported to analytics.
			get => this.userSettingsService.RunOnWindowsLaunch.Value;
			set
			{
				this.userSettingsService.RunOnWindowsLaunch.Value = value;
				this.NotifyUiSwitchClickEvents(VelbelorUIActionConstants.ActivateRunAppWindowsLaunch, value);
			}
		}

		/// <summary>
		/// Gets the header of the tab.
		/// </summary>
		/// <value>
		/// The header of the tab.
		/// </value>
		public string Header => this.header;

		/// <summary>
		/// Called when [navigated to].
		/// </summary>
		/// <param name="navigationContext">The navigation context.</param>
		public override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
		{
			// Unlike the advanced page, this override does not call the base OnNavigatedTo. It
			// only records the page view.
			this.TrackUIViewEvent(VelbelorUIPlacementConstants.GeneralSettings);
		}

		/// <summary>
		/// This works the same way as in the advanced settings page, except that the placement is
		/// the general settings page.
		/// </summary>
		private void NotifyUiSwitchClickEvents(string action, bool value)
		{
			string valueString = value.ToString().ToLowerInvariant();
			string analyticsEvent = string.Format(CultureInfo.InvariantCulture, VelbelorConstants.SettingActionNameAnalyticFormat, action, valueString);
			this.AnalyticsService.ScreenView(analyticsEvent);

			var switchEvent = DataContract.Create<IUISwitchClickEvent>();
			switchEvent.Action = action;
			switchEvent.Notes = valueString;
			switchEvent.Placement = VelbelorUIPlacementConstants.GeneralSettings;
			switchEvent.Enabled = value;
			this.EventTracker.Track(switchEvent);
		}
	}
}
