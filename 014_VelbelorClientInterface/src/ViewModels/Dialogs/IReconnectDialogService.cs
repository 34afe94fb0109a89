using Prism.Regions;
using System.Threading.Tasks;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    /// <summary>
    /// The Reconnect Dialog service
    /// </summary>
    public interface IReconnectDialogService
    {
        /// <summary>
        /// Shows the Reconnect Dialog
        /// </summary>
        /// <param name="parameters">Dialog parameters</param>
        /// <returns>Task with result True (reconnect) or False (do not reconnect</returns>
        Task<bool> ShowReconnectDialog(NavigationParameters parameters);

    }
}
