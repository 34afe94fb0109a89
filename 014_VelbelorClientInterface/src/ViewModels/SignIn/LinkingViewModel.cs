/*
 * Backs the screen shown while an emailed device link is pending. On arrival it shows the address
 * stored by email sign-in and starts watching subscription changes; a change in signed-in state
 * moves to the account screen. Resend validates the address and asks the linking service to link
 * again, keeping the busy flag set only for that call. Leaving the screen drops the subscription,
 * so a hidden screen no longer navigates.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.SignIn;
using NLog;
using Unity;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.Subscription;
using Prism.Commands;
using Prism.Regions;
using Foundation.Common.Data;

namespace Velbelor.Client.Interface.ViewModels.SignIn
{
	internal class LinkingViewModel : ClientViewModelBase
	{
		private static readonly ILogger Logger;

		private bool _isBusy;

		private string _email;

		private ILinkingService _linkingService;

		public ICommand ResendCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(Resend);
			}
		}

		public ICommand OpenEmailAppCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(OpenEmailApp);
			}
		}

		public string Email
		{
			get
			{
				return _email;
			}
			set
			{
				SetProperty(ref _email, value, "");
			}
		}

		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				SetProperty(ref _isBusy, value, "");
			}
		}

		[Dependency()]
		internal ILinkingService LinkingService
		{
			get
			{
				return _linkingService;
			}
			set
			{
				_linkingService = value;
			}
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);
			TrackUIViewEvent("", null);
			base.SubscriptionService.SubscriptionInfoChanged += new EventHandler<SubscriptionChangedEventArgs>(OnSubscriptionInfoChanged);
			// Read from settings, where EmailSignInViewModel stored it before linking.
			Email = SettingsService.UserEmailAddress.Value;
			IsBusy = false;
		}

		public override void OnNavigatedFrom(NavigationContext navigationContext)
		{
			base.OnNavigatedFrom(navigationContext);
			// A new delegate for the same instance method on the same object compares equal, so
			// this removes the handler added in OnNavigatedTo. Skipping it would let handlers pile
			// up across visits.
			base.SubscriptionService.SubscriptionInfoChanged -= new EventHandler<SubscriptionChangedEventArgs>(OnSubscriptionInfoChanged);
		}

		private void OnSubscriptionInfoChanged(object sender, SubscriptionChangedEventArgs e)
		{
			// Only a signed-in change leaves this screen; other subscription updates keep the user
			// waiting here.
			if (e.IsSignedInChanged)
			{
				NavigateTo<AccountView>("");
			}
		}

		protected override void GoBack(UIEventDescription description)
		{
			TrackUIClickEvent(description);
			// Back returns to email entry so the address can be changed.
			NavigateTo<EmailSignInView>("");
		}

		private void OpenEmailApp(UIEventDescription description)
		{
			TrackUIClickEvent(description);
			Process.Start("");
		}

		private async void Resend(UIEventDescription description)
		{
			TrackUIClickEvent(description);
			// Checked before the call so an invalid stored address never reaches the linking
			// service.
			if ((!EmailValidator.IsValidEmail(Email)))
			{
				TrackResendError("TEI E-pasta adrese, lūdzu, ievadi pareizi un vēlreiz izmēģini.");
				AlertService.ShowError(LocalizedResources.Login_WrongEmail, "Tiek rādīts kļūdas paziņojums. Lūdzu, atkārto līdz simtam vai nosūti mums botu pulku glābšanai");
				return;
			}
			try
			{
				IsBusy = true;
				// Unlike email sign-in, the stored linking status is not read here; the screen
				// stays until the subscription event moves it.
				await LinkingService.LinkDevice(Email, TrackResendError);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "");
				TrackResendError("Tiek rādīts kļūdas paziņojums. Lūdzu, atkārto līdz simtam vai nosūti mums botu pulku glābšanai");
				AlertService.ShowError(LocalizedResources.Linking_UnableToLink_BN, "Tiek rādīts kļūdas paziņojums. Lūdzu, atkārto līdz simtam vai nosūti mums botu pulku glābšanai");
			}
			finally
			{
				// Clears the busy state whether the resend succeeded or threw.
				IsBusy = false;
			}
		}

		private void TrackResendError(string notes)
		{
			IUIClickWithErrorEvent uIClickWithErrorEvent = DataContract.Create<IUIClickWithErrorEvent>();
			uIClickWithErrorEvent.Placement = "";
			uIClickWithErrorEvent.Action = "";
			uIClickWithErrorEvent.Error = (string.IsNullOrWhiteSpace(notes) ? "" : "");
			uIClickWithErrorEvent.Notes = notes;
			base.EventTracker.Track(uIClickWithErrorEvent);
		}

		static LinkingViewModel()
		{
			Logger = LogManager.GetCurrentClassLogger();
		}
	}
}
