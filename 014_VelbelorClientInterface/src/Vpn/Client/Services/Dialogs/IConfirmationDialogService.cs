// Written for the callers in 014 (no file held it): asks the user to confirm; answers true when confirmed. The callers
// name the confirm caption confirmText, okButtonText or proceedCaption; dialogKey names the
// question (tracked).
using System.Threading.Tasks;

namespace Vpn.Client.Services.Dialogs
{
    public interface IConfirmationDialogService
    {
        Task<bool> ShowConfirmationDialog(
            string title,
            string text,
            string dialogKey = null,
            string cancelText = null,
            string confirmText = null,
            string okButtonText = null,
            string proceedCaption = null);
    }
}
