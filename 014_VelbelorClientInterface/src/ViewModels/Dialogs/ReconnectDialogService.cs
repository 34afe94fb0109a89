/*
 * Shows the reconnect dialog and returns a task that completes with true when the dialog service
 * reports the dialog closed. The completion source is kept in a field between the show call and
 * the close callback.
 */
using System.Threading.Tasks;
using Velbelor.Client.Interface.Views.Dialogs;
using Foundation.Annotations;
using Prism.Regions;
using Vpn.Client.Services.Dialogs;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
	public class ReconnectDialogService : IReconnectDialogService
	{
		private readonly IDialogService dialogService;
		private TaskCompletionSource<bool> dialogTCS;

		public ReconnectDialogService(IDialogService dialogService)
		{
			Check.NotNull(dialogService, nameof(dialogService));

			this.dialogService = dialogService;
		}

		public async Task<bool> ShowReconnectDialog(NavigationParameters parameters)
		{
			// RunContinuationsAsynchronously keeps the awaiting caller from resuming inline inside
			// the dialog's close callback.
			dialogTCS = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

			dialogService.Show<ReconnectDialog>(parameters, OnClosedResultCallback);

			return await dialogTCS.Task;
		}

		private void OnClosedCallback()
		{
			// TrySetResult ignores a second close notification instead of throwing.
			dialogTCS.TrySetResult(true);
		}

		private void OnClosedResultCallback()
		{
			OnClosedCallback();
		}
	}
}
