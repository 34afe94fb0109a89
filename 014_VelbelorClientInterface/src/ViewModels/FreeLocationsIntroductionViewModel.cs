/*
 * Backs an introduction dialog for free locations. Every action first records the click and
 * dismisses the dialog. Show-me then navigates to virtual location selection, while close and back
 * both run the launch strategy instead.
 */
using System.Windows.Input;
using Velbelor.Client.Interface.LaunchStrategy;
using Velbelor.Client.Interface.Views;
using Prism.Commands;
using Unity;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;

namespace Velbelor.Client.Interface.ViewModels
{
	internal sealed class FreeLocationsIntroductionViewModel : ClientViewModelBase
	{
		private IApplicationLaunchStrategy _applicationLaunchStrategy;

		public ICommand ShowMeCommand
		{
			get
			{
				return new DelegateCommand<UIEventDescription>(delegate(UIEventDescription a)
				{
					TrackUIClickEvent(a, null);
					base.DialogService.DismissDialog();
					NavigateTo<SelectVirtualLocationView>("");
				});
			}
		}

		/// <summary>
		/// Injected by Unity after construction; Close and GoBack depend on it being set.
		/// </summary>
		[Dependency]
		internal IApplicationLaunchStrategy ApplicationLaunchStrategy
		{
			get
			{
				return _applicationLaunchStrategy;
			}
			set
			{
				_applicationLaunchStrategy = value;
			}
		}

		protected override void Close(UIEventDescription description)
		{
			TrackUIClickEvent(description, null);
			base.DialogService.DismissDialog();
			ApplicationLaunchStrategy.Execute();
		}

		/// <summary>
		/// Handles back exactly like Close, so either way the launch continues.
		/// </summary>
		protected override void GoBack(UIEventDescription description)
		{
			TrackUIClickEvent(description, null);
			base.DialogService.DismissDialog();
			ApplicationLaunchStrategy.Execute();
		}
	}
}
