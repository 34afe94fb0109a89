// Written for the callers in 014 (no file held it): asks through ConfirmationDialog and completes
// with the user's answer (true when confirmed).
using System;
using System.Threading.Tasks;
using Prism.Regions;
using Velbelor.Client.Interface.Views.Dialogs;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.ViewModels.Dialogs;
using Vpn.Client.Services.Dialogs;

namespace Velbelor.Client.Interface.Services
{
    public sealed class ConfirmationDialogService : IConfirmationDialogService
    {
        private readonly IDialogService dialogService;

        public ConfirmationDialogService(IDialogService dialogService)
        {
            this.dialogService = dialogService;
        }

        /// <summary>
        /// The returned task finishes only when the dialog calls the result callback, and it
        /// carries that callback's bool. If the callback is never called, the task stays pending.
        /// </summary>
        public Task<bool> ShowConfirmationDialog(
            string title,
            string text,
            string dialogKey = null,
            string cancelText = null,
            string confirmText = null,
            string okButtonText = null,
            string proceedCaption = null)
        {
            // RunContinuationsAsynchronously keeps code that awaits the answer from running inline
            // inside the dialog's callback. Because TrySetResult is used, a second call of the
            // callback is ignored and the first answer stands.
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            // The confirm label takes the first non-null of confirmText, okButtonText and
            // proceedCaption, and otherwise "OK". For example, passing only proceedCaption
            // "Continue" labels the button "Continue". dialogKey goes through as the placement and
            // may be null.
            dialogService.Show<ConfirmationDialog>(new NavigationParameters
            {
                { ConfirmationDialogViewModel.TitleKey, title },
                { ConfirmationDialogViewModel.TextKey, text },
                { ConfirmationDialogViewModel.ConfirmTextKey, confirmText ?? okButtonText ?? proceedCaption ?? "OK" },
                { ConfirmationDialogViewModel.CancelTextKey, cancelText ?? "Cancel" },
                { Parameters.Placement, dialogKey },
                { ConfirmationDialogViewModel.ResultKey, new Action<bool>(confirmed => answer.TrySetResult(confirmed)) },
            });

            return answer.Task;
        }
    }
}
