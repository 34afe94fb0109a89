/*
 * Backs the sign-in choice screen, which offers Google sign-in or a move to email sign-in. While
 * the screen is shown it listens for subscription changes and steps back in navigation history
 * once the signed-in state changes. The explicit back action instead goes straight to the account
 * screen.
 */
using System;
using System.Windows.Input;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.SignIn;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Dialogs;
using Vpn.Client.Services.GoogleSignIn;
using Vpn.Client.Services.Subscription;
using Prism.Commands;
using Prism.Regions;

namespace Velbelor.Client.Interface.ViewModels.SignIn
{
	public class SignInViewModel : ClientViewModelBase
	{
		private readonly IGoogleSignInService _googleSignInService;

		public ICommand GoogleSignInCommand
		{
			get
			{
				return new DelegateCommand(GoogleSignIn);
			}
		}

		public ICommand MailSignInCommand
		{
			get
			{
				return new DelegateCommand(MailSignIn);
			}
		}

		public IGoogleSignInService GoogleSignInService => _googleSignInService;

		public SignInViewModel(IGoogleSignInService googleSignInService)
		{
			_googleSignInService = googleSignInService;
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);
			base.SubscriptionService.SubscriptionInfoChanged += new EventHandler<SubscriptionChangedEventArgs>(OnSubscriptionInfoChanged);
		}

		public override void OnNavigatedFrom(NavigationContext navigationContext)
		{
			base.OnNavigatedFrom(navigationContext);
			// Removes the handler added on arrival, because delegates for the same method and
			// object compare equal.
			base.SubscriptionService.SubscriptionInfoChanged -= new EventHandler<SubscriptionChangedEventArgs>(OnSubscriptionInfoChanged);
		}

		protected override void GoBack(UIEventDescription description)
		{
			TrackUIClickEvent(description);
			NavigateTo<AccountView>("");
		}

		private void OnSubscriptionInfoChanged(object sender, SubscriptionChangedEventArgs e)
		{
			if (e.IsSignedInChanged)
			{
				NavigationService.GoBack("");
			}
		}

		private async void GoogleSignIn()
		{
			// Only a false result shows the Google error; a true result does nothing here and
			// leaves any navigation to OnSubscriptionInfoChanged.
			if (!(await GoogleSignInService.HandleGoogleSignIn()))
			{
				AlertService.ShowError(LocalizedResources.SignInView_Google_Error_Text, "");
			}
		}

		private void MailSignIn()
		{
			// Unlike GoBack, this navigation records no click event.
			NavigateTo<EmailSignInView>("");
		}
	}
}
