// Written for the callers in 014 (no file held it): short alerts over the main window; placement names where the
// alert came from (tracked).
using System.Windows.Input;

namespace Vpn.Client.Services.Dialogs
{
    public interface IAlertService
    {
        void ShowError(string message, string placement);

        void ShowSuccess(string message, string placement);

        void ShowErrorWithAction(string message, string actionText, ICommand actionCommand, string placement);
    }
}
