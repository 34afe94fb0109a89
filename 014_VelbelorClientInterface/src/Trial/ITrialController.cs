namespace Velbelor.Client.Interface.Trial
{
    /// <summary>
    /// Trial Controller
    /// </summary>
    public interface ITrialController
    {
        /// <summary>
        /// Returns true, if it is necessary to show paywall to the user and false otherwise
        /// </summary>
        /// <returns>True if Paywall needs to be shown otherwise false</returns>
        bool NeedToShow();
        /// <summary>
        /// Show Paywall
        /// </summary>
        /// <param name="notes">Track event notes</param>
        void Show(string notes );
    }
}
