namespace Velbelor.Client.Interface.ViewModels.Settings
{
	using Velbelor.Client.Interface.Services;
	using Velbelor.Client.Interface.Views.Settings;
	using Foundation.Annotations;
	using Foundation.Common.Data;
	using Foundation.Sdk;
	using Foundation.Sdk.Features;
	using Prism.Commands;
	using Prism.Regions;
	using System;
	using System.Globalization;
	using System.Runtime.CompilerServices;
	using Vpn.Client.Interface.Common;
	using Vpn.Client.Interface.Services;
	using Vpn.Client.Interface.Tracking;
	using Vpn.Client.Services.Connection;
	using Vpn.Client.Services.Dialogs;
	using Vpn.Client.Services.Support;
	using Vpn.Client.Services.UserSettings;

	/// <summary>
	/// View model of the advanced settings page.
	/// </summary>
	internal sealed partial class AdvancedSettingsViewModel : SettingsViewModelBase, ISettingsTabItemViewModel
	{
		/// <summary>
		/// The fields keep the switch states the page is editing. Prevent IP leak and local network
		/// protection live only in these fields until ApplyChanges writes them to the user
		/// settings.
		/// </summary>
		private readonly IUserSettingsService userSettingsService;
		private readonly IFeatureManager featureManager;
		private readonly IProductInstance productInstance;
		private readonly IConfirmationDialogService confirmationDialogService;
		/// <summary>
		/// isPreventIpLeakEnabled and isLocalNetworkProtectionEnabled are compared with the stored
		/// settings in IsSelectionChanged. That comparison is what marks the page as changed.
		/// </summary>
		private bool isPreventIpLeakEnabled;
		private bool isLocalNetworkProtectionEnabled;
		/// <summary>
		/// ApplyChanges writes anything only while this is true. It is true only between
		/// OnNavigatedTo and OnNavigatedFrom, so a page that is not shown never saves.
		/// </summary>
		private bool saveValuesEnabled;
		private bool killSwitchEnabled;
		private readonly string header;

		/// <summary>
		/// Initializes a new instance of the <see cref="AdvancedSettingsViewModel" /> class.
		/// </summary>
		/// <param name="userSettingsService">The service used to access the user settings.</param>
		/// <param name="featureManager">The feature manager used to determine whether a feature is available.</param>
		/// <param name="productInstance">The running product instance.</param>
		/// <param name="reconnectService">The service used to determine whether a connection reset is required.</param>
		/// <param name="confirmationDialogService">The service used to show a dialog that requires the user to confirm their decision.</param>
		public AdvancedSettingsViewModel(
			IUserSettingsService userSettingsService,
			IFeatureManager featureManager,
			IProductInstance productInstance,
			IConfirmationDialogService confirmationDialogService,
			IReconnectService reconnectService)
			: base(reconnectService)
		{
			this.userSettingsService = Check.NotNull(userSettingsService, nameof(userSettingsService));
			this.featureManager = Check.NotNull(featureManager, nameof(featureManager));
			this.productInstance = Check.NotNull(productInstance, nameof(productInstance));
			this.confirmationDialogService = Check.NotNull(confirmationDialogService, nameof(confirmationDialogService));
			this.header = LocalizedResources.Settings_AdvancedSettings;
			this.saveValuesEnabled = false;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the killswitch is turned on or off.
		/// Killswitch is a functionality when <see cref="PreventIPLeak" /> and <see cref="LocalNetworkProtection" /> is enabled, 
		/// and somehow it gets disabled (from tray Quit option, system reboot, etc), internet conectivity for the user will be shut off.
		/// </summary>
		/// <value>
		/// <c>true</c> if the killswitch is turned on; otherwise, <c>false</c>.
		/// </value>
		public bool KillSwitch
		{
			// The kill switch bypasses the pending fields. It is read from and written to the user
			// settings directly, so IsSelectionChanged never sees it.
			get => this.userSettingsService.KillSwitch.Value;
			set => this.PersistKillSwitch(value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether local network protection is enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if local network protection is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool LocalNetworkProtection
		{
			get => this.isLocalNetworkProtectionEnabled;
			set => this.ChangeLocalNetworkProtection(value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether ip leak prevention is enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if ip leak prevention is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool PreventIPLeak
		{
			// The getter returns the pending field, not the stored setting. A declined
			// confirmation therefore leaves the switch showing its earlier value.
			get => this.isPreventIpLeakEnabled;
			set => this.ChangePreventIpLeak(value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether to turn on Vpn for unsafe wifi hotspots or not
		/// </summary>
		/// <value>
		/// <c>true</c> if Vpn will turn on automatically when connecting to an unsafe Wifi Hotspot; otherwise, <c>false</c>.
		/// </value>
		public bool UnsafeWiFiHotspots
		{
			get => this.userSettingsService.TurnOnForUnsafeHotspots.Value;
			// Each hotspot switch is stored as soon as it is set and then reported to analytics.
			// It takes no part in IsSelectionChanged or ApplyChanges.
			set { this.userSettingsService.TurnOnForUnsafeHotspots.Value = value; NotifyUiSwitchClickEvents(VelbelorUIActionConstants.ActivateKillSwitchUnsafeWifi, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to turn on Vpn for safe wifi hotspots or not
		/// </summary>
		/// <value>
		/// <c>true</c> if Vpn will turn on automatically when connecting to a safe Wifi Hotspot; otherwise, <c>false</c>.
		/// </value>
		public bool SafeWiFiHotspots
		{
			get => this.userSettingsService.TurnOnForSafeHotspots.Value;
			set { this.userSettingsService.TurnOnForSafeHotspots.Value = value; NotifyUiSwitchClickEvents(VelbelorUIActionConstants.DisableKillSwitchSafeWifi, value); }
		}

		/// <summary>
		/// Gets a value indicating whether prevent ip leak option is available in the Autopilot administration.
		/// </summary>
		/// <value>
		/// <c>true</c> if prevent ip leak option is available; otherwise, <c>false</c>.
		/// </value>
		public bool PreventIPLeakAvailable => this.featureManager.IsFeatureEnabled(VelbelorFeatureKeys.PreventIPLeak);

		/// <summary>
		///  Gets a value indicating whether killswitch option is available in the Autopilot administration.
		/// </summary>
		/// <value>
		/// <c>true</c> if killswitch option is available; otherwise, <c>false</c>.
		/// </value>
		public bool KillSwitchAvailable => this.featureManager.IsFeatureEnabled(VelbelorFeatureKeys.KillSwitch);

		/// <summary>
		/// Gets or sets a value indicating whether the killswitch is enabled or not. 
		/// It means if PIL and Local Network Protection are turned on and the Internet connection is lost due to VPN disconnection,
		/// the Internet connection could be recovered when reconnecting to the VPN.
		/// To restore it, the client need to be closed by right-clicking its icon from the system tray and choosing "Quit Velbelor".
		/// </summary>
		/// <value>
		/// <c>true</c> if PIL and Local Network Protection were enabled in the last connection; otherwise, <c>false</c>.
		/// </value>
		public bool KillSwitchEnabled
		{
			get { return this.killSwitchEnabled; }
			set { this.killSwitchEnabled = value; }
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
		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			// This must be set before the fields are reloaded from the user settings. Otherwise
			// ApplyChanges stays disabled for the whole visit.
			this.saveValuesEnabled = true;
			this.TrackUIViewEvent(VelbelorUIPlacementConstants.AdvancedSettings);
			// The fields are reset to the stored values on every visit. Changes left unapplied on
			// the last visit are dropped.
			this.isPreventIpLeakEnabled = this.userSettingsService.PreventIPLeaks.Value;
			this.isLocalNetworkProtectionEnabled = this.userSettingsService.LocalNetworkProtection.Value;
			this.KillSwitchEnabled = this.userSettingsService.IsKillSwitchEnabled;

			// The fields were assigned directly, past the setters. Without these notifications the
			// bound switches keep showing stale values.
			this.RaisePropertyChanged(nameof(this.PreventIPLeak));
			this.RaisePropertyChanged(nameof(this.LocalNetworkProtection));
			this.RaisePropertyChanged(nameof(this.KillSwitch));
			this.RaisePropertyChanged(nameof(this.KillSwitchEnabled));

			// This subscription is paired with the unsubscribe in OnNavigatedFrom. Subscribing
			// with no matching unsubscribe would attach the handler again on every visit.
			this.PrepareFeatureManagerEvents();
			this.CheckIsReconnectRequired();
		}

		/// <summary>
		/// Called when [navigated from].
		/// </summary>
		/// <param name="navigationContext">The navigation context.</param>
		public override void OnNavigatedFrom(NavigationContext navigationContext)
		{
			base.OnNavigatedFrom(navigationContext);

			// Clearing this first means an ApplyChanges that runs after leaving the page writes
			// nothing.
			this.saveValuesEnabled = false;
			this.StopListeningToFeatureManagerChanges();
		}

		/// <summary>
		/// Verifies whether the settings where modified since entering the settings page.
		/// </summary>
		/// <returns><c>true</c> if the settings were modified; otherwise, <c>false</c>.</returns>
		protected override bool IsSelectionChanged()
		{
			if (this.userSettingsService.PreventIPLeaks.Value != this.isPreventIpLeakEnabled)
			{
				return true;
			}

			if (this.userSettingsService.LocalNetworkProtection.Value != this.isLocalNetworkProtectionEnabled)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Applies the changes to the selected settings.
		/// </summary>
		protected override void ApplyChanges()
		{
			if (this.saveValuesEnabled)
			{
				// The order of these writes matters. If prevent IP leak is saved as on,
				// RouteDomains is cleared before the local network protection branch runs, so that
				// branch's restore step is skipped.
				this.userSettingsService.PreventIPLeaks.Value = this.isPreventIpLeakEnabled;
				if (this.isPreventIpLeakEnabled)
				{
					this.userSettingsService.RouteDomains.Value = false;
				}

				this.userSettingsService.LocalNetworkProtection.Value = this.isLocalNetworkProtectionEnabled;

				if (this.isLocalNetworkProtectionEnabled)
				{
					// Turning on local network protection while RouteDomains is still set replaces
					// the pending prevent IP leak value with PreventIPLeaksRestore. The new value
					// is stored as well as kept in the field. After that, both domain lists are
					// switched off.
					if (this.userSettingsService.RouteDomains.Value)
					{
						this.isPreventIpLeakEnabled = this.userSettingsService.PreventIPLeaksRestore.Value;
						this.userSettingsService.PreventIPLeaks.Value = this.isPreventIpLeakEnabled;
					}
					this.userSettingsService.ExcludeDomains.Value = false;
					this.userSettingsService.RouteDomains.Value = false;
				}

				this.CheckIsReconnectRequired();
			}
		}

		/// <summary>
		/// This is async void because it is called from a property setter. An exception thrown
		/// after the await cannot be caught by the caller.
		/// </summary>
		private async void ChangePreventIpLeak(bool value)
		{
			// Switching prevent IP leak off, or switching it on while RouteDomains is off, takes
			// effect at once. Switching it on while RouteDomains is on first asks the user to
			// confirm.
			if (!value || !this.userSettingsService.RouteDomains.Value)
			{
				this.isPreventIpLeakEnabled = value;
				this.NotifyUiSwitchClickEvents(VelbelorUIActionConstants.ActivateIPLeakProtection, value);
				this.CheckIsReconnectRequired();
			}
			else
			{
				var confirmationDetails = string.Format(CultureInfo.InvariantCulture, LocalizedResources.SplitTunnelingSelection_RouteViaVpnConfirmationFormat, LocalizedResources.SplitTunnelingSelection_RouteViaVpn, LocalizedResources.Settings_PreventIPLeak);
				var isConfirmed = await confirmationDialogService.ShowConfirmationDialog(LocalizedResources.Settings_PreventIPLeak, confirmationDetails, VelbelorDialogKeyConstants.ConfirmationSwitchedOffText, proceedCaption: LocalizedResources.Dialog_Proceed);
				if (isConfirmed)
				{
					this.isPreventIpLeakEnabled = value;
					this.NotifyUiSwitchClickEvents(VelbelorUIActionConstants.ActivateIPLeakProtection, value);
					this.CheckIsReconnectRequired();
				}
			}

			// This notification runs on every path, including a declined dialog. It moves the
			// bound switch back to the value actually held in the field.
			this.RaisePropertyChanged(nameof(this.PreventIPLeak));
		}

		private void ChangeLocalNetworkProtection(bool value)
		{
			this.isLocalNetworkProtectionEnabled = value;
			this.NotifyUiSwitchClickEvents(VelbelorUIActionConstants.ActivateLocalNetworkProtection, value);
			this.CheckIsReconnectRequired();
			// KillSwitchEnabled is raised here, but this method never changes its value.
			this.RaisePropertyChanged(nameof(this.KillSwitchEnabled));
		}

		private async void PersistKillSwitch(bool value)
		{
			// Only turning the kill switch on needs confirmation. Turning it off is stored with no
			// dialog.
			if (value)
			{
				string confirmationMessage = string.Format(CultureInfo.InvariantCulture, LocalizedResources.KillSwitchDialog_Text, this.productInstance.DisplayName);
				var isConfirmed = await confirmationDialogService.ShowConfirmationDialog(LocalizedResources.KillSwitchDialog_Title, confirmationMessage, VelbelorDialogKeyConstants.KillSwitch);
				if (!isConfirmed)
				{
					// On a declined dialog nothing is stored, reported or raised.
					return;
				}
			}

			this.userSettingsService.KillSwitch.Value = value;
			this.NotifyUiSwitchClickEvents(VelbelorUIActionConstants.ActivateKillSwitch, value);
			this.RaisePropertyChanged(nameof(this.KillSwitch));
		}

		private void PrepareFeatureManagerEvents()
		{
			this.featureManager.FeatureChanged += this.FeatureChanged;
		}

		private void StopListeningToFeatureManagerChanges()
		{
			this.featureManager.FeatureChanged -= this.FeatureChanged;
		}

		private void NotifyUiSwitchClickEvents(string action, bool value)
		{
			// The flag is turned into the lowercase text "true" or "false". That text is used both
			// in the analytics name and as Notes.
			string valueString = value.ToString().ToLowerInvariant();
			// SettingActionNameAnalyticFormat gets two arguments: the action as {0} and the
			// lowercase flag as {1}.
			string analyticsEvent = string.Format(CultureInfo.InvariantCulture, VelbelorConstants.SettingActionNameAnalyticFormat, action, valueString);
			this.AnalyticsService.ScreenView(analyticsEvent);

			var switchEvent = DataContract.Create<IUISwitchClickEvent>();
			switchEvent.Action = action;
			switchEvent.Notes = valueString;
			switchEvent.Placement = VelbelorUIPlacementConstants.AdvancedSettings;
			switchEvent.Enabled = value;
			this.EventTracker.Track(switchEvent);
		}
	}
}
