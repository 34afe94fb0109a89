/*
 * Account screen view model that mirrors subscription details and the device linking status from
 * shared services into bindable properties, and turns two commands into navigation or a dialog.
 * Initialize reads the current values first and then subscribes to change events, so later updates
 * arrive through UpdateSubscription and OnLinkingStatusChanged. OnNavigatedTo logs a view event
 * and can redirect to sign-in.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Velbelor.Client.Interface.Views.Dialogs;
using Velbelor.Client.Interface.Views.Purchase;
using Velbelor.Client.Interface.Views.SignIn;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Linking;
using Foundation.Common;
using Vpn.Client.Interface.Tracking;
using Velbelor.Client.Interface.ViewModels.Enums;

namespace Velbelor.Client.Interface.ViewModels;

internal sealed class AccountViewModel : VelbelorViewModelBase
{
	private UserType _userType;
	private int _linkedDevices;
	private int _maxDevices;
	private string _userEmail;

	private DateTime _expirationDate;
	
	/// <summary>
	/// Each read builds a new command, and its UIEventDescription argument supplies the placement
	/// and action used for tracking and navigation.
	/// </summary>
	public ICommand GoPremiumCommand => new DelegateCommand<UIEventDescription>(OnGoPremium);
	public ICommand LinkCommand => new DelegateCommand<UIEventDescription>(OnLink);
    
	public UserType UserType
	{
		get => _userType;
		set => SetProperty(ref _userType, value);
	}

	public int LinkedDevices
	{
		get => _linkedDevices;
		set => SetProperty(ref _linkedDevices, value);
	}

	public int MaxDevices
	{
		get => _maxDevices;
		set => SetProperty(ref _maxDevices, value);
	}

	public string UserEmail
	{
		get => _userEmail;
		set => SetProperty(ref _userEmail, value);
	}

	public DateTime ExpirationDate
	{
		get => _expirationDate;
		set => SetProperty(ref _expirationDate, value);
	}
	
	private DeviceLinkingStatus _linkingStatus;

	public DeviceLinkingStatus LinkingStatus
	{
		get => _linkingStatus;
		set => SetProperty(ref _linkingStatus, value);
	}

	public override void OnNavigatedTo(NavigationContext navigationContext)
	{
		base.OnNavigatedTo(navigationContext);

        // The Notes value goes out with the view tracking event as its context.
        Notes = (string)navigationContext.Parameters[VelbelorNavigationParametersKeys.Notes];
		TrackUIViewEvent("account", Notes);

		// All three conditions must hold. ContainsKey runs first so the bool cast never reads an
		// absent entry. For example, ShowLinkingDialog true with status Linked stays on this
		// screen.
		if (navigationContext.Parameters.ContainsKey(VpnNavigationParametersKeys.ShowLinkingDialog) &&
		    (bool)navigationContext.Parameters[VpnNavigationParametersKeys.ShowLinkingDialog] &&
		    SettingsService.LinkingStatus.Value == DeviceLinkingStatus.LoggedOut)
		{
			NavigateTo<SignInView>();
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		// The current values are read before subscribing, so the view is filled even if no change
		// event ever fires.
		LinkingStatus = SettingsService.LinkingStatus.Value;

		UpdateSubscription(SubscriptionService.SubscriptionInfo);

		SettingsService.LinkingStatus.ValueChanged += OnLinkingStatusChanged;
		SubscriptionService.SubscriptionInfoChanged += OnSubscriptionChanged;
	}

	/// <summary>
	/// Copies the five fields into properties through SetProperty, which is how the bound view is
	/// told of the new values.
	/// </summary>
	private void UpdateSubscription(SubscriptionInfo info)
	{
		UserEmail = info.Email;
		LinkedDevices = info.LinkedDevices;
		MaxDevices = info.MaxDevices;
		ExpirationDate = info.ExpirationDate;
		UserType = info.UserType;
	}

	private void OnGoPremium(UIEventDescription e)
	{
		// Premium users return here, so they get no tracking and no paywall navigation.
		if (UserType == UserType.Premium)
			return;

        // Tracking
        AnalyticsService.ScreenView("Account_GoPremium");
        TrackUIClickEvent(e);

        // The click placement travels as Notes, so the paywall view receives the context it was
        // opened from.
        var parameters = new NavigationParameters
        {
            { VelbelorNavigationParametersKeys.Notes, e.Placement },
            { VelbelorNavigationParametersKeys.PaywallType, PaywallType.General }
        };
        NavigateTo<StripeWebView>(parameters);
    }

	private void OnLink(UIEventDescription e)
	{
        // Tracking
        AnalyticsService.ScreenView("Account_Link_An_Email");
        TrackUIClickEvent(e);

		var parameters = new NavigationParameters
		{
			{ VelbelorNavigationParametersKeys.Notes, e.Placement }
		};

		// LoggedOut and Linked both open sign-in with the click's action, while Unlinked shows the
		// sign-out dialog with Notes. Any other status does nothing.
		switch (LinkingStatus)
		{
			case DeviceLinkingStatus.LoggedOut:
			case DeviceLinkingStatus.Linked:
				NavigateTo<SignInView>(e.Action);
				break;
			case DeviceLinkingStatus.Unlinked:
				DialogService.Show<SignOutDialog>(parameters);
				break;
		}
	}

	private void OnSubscriptionChanged(object sender, SubscriptionChangedEventArgs e)
	{
		// Runs on each subscription change and reuses the same copy step as Initialize.
		UpdateSubscription(e.Value);
	}

	private void OnLinkingStatusChanged(object sender, ValueEventArgs<DeviceLinkingStatus> e)
	{
		LinkingStatus = e.Value;
	}
}
