/*
 * Runs email sign-in: it prefills the stored address, reports field errors through IDataErrorInfo,
 * and links the device by email. SignIn checks connectivity first, then switches validation on so
 * the indexer starts reporting, saves the address and calls the linking service. It moves to the
 * linking screen only when the stored linking status is Pending. Editing the address switches
 * validation off again, so errors appear only after an attempt.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Velbelor.Client.Interface.ViewModels.Dialogs;
using Velbelor.Client.Interface.Views.SignIn;
using NLog;
using Unity;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Dialogs;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.NetworkAvailability;
using Prism.Commands;
using Prism.Regions;
using Foundation.Common.Data;

namespace Velbelor.Client.Interface.ViewModels.SignIn
{
	internal class EmailSignInViewModel : ClientViewModelBase, IDataErrorInfo
	{
		private static readonly ILogger Logger;

		private readonly INetworkAvailabilityChecker _networkAvailabilityChecker;

		private string _email;

		private bool _isBusy;

		private bool _isValidationEnabled;

		private ILinkingService _linkingService;

		public ICommand SignInCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(SignIn);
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
				// Clearing the flag hides any error from an earlier attempt while the user edits;
				// SignIn sets it again.
				_isValidationEnabled = false;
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

		public string Error => null;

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

		public string this[string name]
		{
			get
			{
				string result = null;
				// Returns an error only while validation is on and the address fails
				// EmailValidator; otherwise null means no error. A blank or whitespace address
				// gets the empty-address message, and any other failing address gets the
				// invalid-address message.
				if (name == "" && _isValidationEnabled && !Velbelor.Client.Interface.ViewModels.Dialogs.EmailValidator.IsValidEmail(Email))
				{
					result = (string.IsNullOrWhiteSpace(Email) ? LocalizedResources.Login_EmailEmpty : LocalizedResources.Login_EmailInvalid);
				}
				return result;
			}
		}

		public EmailSignInViewModel(
			INetworkAvailabilityChecker networkAvailabilityChecker
		)
		{
			_networkAvailabilityChecker = networkAvailabilityChecker;
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);
			TrackUIViewEvent("", null);
			// Prefills from the address saved by an earlier SignIn.
			Email = SettingsService.UserEmailAddress.Value;
			IsBusy = false;
		}

		protected override void GoBack(UIEventDescription description)
		{
			TrackUIClickEvent(description);
			NavigateTo<SignInView>("");
		} 

		private async void SignIn(UIEventDescription description)
		{
			TrackUIClickEvent(description);
			// Going offline stops the attempt before validation is switched on, so no field error
			// appears.
			if (!_networkAvailabilityChecker.IsNetworkAvailable)
			{
				AlertServiceExtensions.ShowError(AlertService, new AlertMetadata(LocalizedResources.Connection_NoInternetConnection, ""));
				return;
			}
			_isValidationEnabled = true;
			// After validation is enabled, raising the change lets bound views re-read the indexer
			// and show the field error.
			RaisePropertyChanged("");
			if ((!EmailValidator.IsValidEmail(Email)))
			{
				TrackSignInError("TEI E-pasta adrese, lūdzu, ievadi pareizi un vēlreiz izmēģini.");
				AlertService.ShowError(LocalizedResources.Login_WrongEmail, "TEI E-pasta adrese, lūdzu, ievadi pareizi un vēlreiz izmēģini.");
				return;
			}
			// Saved before linking so the linking screen, which reads this setting when shown,
			// displays the address used.
			SettingsService.UserEmailAddress.Value = Email;
			try
			{
				IsBusy = true;
				// TrackSignInError is handed to the service as a callback taking a notes string.
				await LinkingService.LinkDevice(Email, TrackSignInError);
				DeviceLinkingStatus status = SettingsService.LinkingStatus.Value;
				// Any status other than Pending leaves the user on this screen.
				if (status == DeviceLinkingStatus.Pending)
				{
					NavigateTo<LinkingView>("");
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "");
				TrackSignInError("Tiek rādīts kļūdas paziņojums. Lūdzu, atkārto līdz simtam vai nosūti mums botu pulku glābšanai");
				AlertService.ShowError(LocalizedResources.Linking_UnableToLink_BN, "Tiek rādīts kļūdas paziņojums. Lūdzu, atkārto līdz simtam vai nosūti mums botu pulku glābšanai");
			}
			finally
			{
				// Runs on success and on failure, so the busy state clears even after an
				// exception.
				IsBusy = false;
			}
		}

		private void TrackSignInError(string notes)
		{
			IUIClickWithErrorEvent uIClickWithErrorEvent = DataContract.Create<IUIClickWithErrorEvent>();
			uIClickWithErrorEvent.Placement = "";
			uIClickWithErrorEvent.Action = "";
			uIClickWithErrorEvent.Error = (string.IsNullOrWhiteSpace(notes) ? "" : "");
			uIClickWithErrorEvent.Notes = notes;
			base.EventTracker.Track(uIClickWithErrorEvent);
		}

		static EmailSignInViewModel()
		{
			Logger = LogManager.GetCurrentClassLogger();
		}
	}
}
