/*
 * View model for the reconnect dialog. Each navigation to it reads notes, a kill-switch flag and a
 * disconnect callback from the navigation parameters, records a view event and clears the waiting
 * flag. The Reconnect command then shows the waiting state, awaits that callback with the click
 * description, and dismisses the dialog with the same description.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Velbelor.Client.Interface.Common;
using Velbelor.Client.Interface.Tracking.UIEvent;
using Foundation.Annotations;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.Linking;
using NavigationParameters = Prism.Regions.NavigationParameters;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
	internal sealed class ReconnectDialogViewModel : DialogViewModel
	{
		/// <summary>
		/// Public so callers that build the navigation parameters use the same key that
		/// OnNavigatedTo reads.
		/// </summary>
		public const string IsDisablingKillSwitchKey = "IsDisablingKillSwitch";

		#region Private fields

		private bool isWaiting;
		private bool isDisablingKillSwitch;

		private Func<UIEventDescription, Task> linkingDisconnectCallback;
		private ILinkingService linkingService;

		#endregion

		public ICommand ReconnectCommand => new DelegateCommand<UIEventDescription>(async description =>
		                                                                             {
			                                                                             IsWaiting = true;

			                                                                             await linkingDisconnectCallback(description);

			                                                                             this.DismissDialog(description);
		                                                                             });

		public bool IsWaiting
		{
			get => isWaiting;
			set => SetProperty(ref isWaiting, value);
		}

		public bool IsDisablingKillSwitch
		{
			get => isDisablingKillSwitch;
			set => SetProperty(ref isDisablingKillSwitch, value);
		}

		#region Dependency properties

		/// <summary>
		/// Unity fills this through property injection after construction, not through the
		/// constructor.
		/// </summary>
		[Dependency]
		internal ILinkingService LinkingService
		{
			get => linkingService;

			set => linkingService = value;
		}

		#endregion

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			// The direct cast throws if the value stored under "notes" is not a string.
			Notes = (string)navigationContext.Parameters["notes"];
			TrackUIViewEvent(EventPlacements.ReconnectDialog, Notes);
			// Cleared on each navigation so a waiting state from an earlier showing is not carried
			// over.
			IsWaiting = false;
			IsDisablingKillSwitch = navigationContext.Parameters.GetOrDefault<bool>(IsDisablingKillSwitchKey);
			// `as` leaves the callback null when the parameter is absent or of another type.
			// ReconnectCommand calls it without a check, so whoever opens the dialog must supply
			// it.
			linkingDisconnectCallback = navigationContext.Parameters[Vpn.Client.Services.Linking.LinkingService.DefaultDisconnectCallbackKey] as Func<UIEventDescription, Task>;
		}
	}
}
