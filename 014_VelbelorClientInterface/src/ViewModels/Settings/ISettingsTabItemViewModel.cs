namespace Velbelor.Client.Interface.ViewModels.Settings
{
    /// <summary>
    /// Each settings tab item supplies the header text shown for its tab.
    /// </summary>
    internal interface ISettingsTabItemViewModel
    {
        /// <summary>
        /// Gets the dialog's header
        /// </summary>
        string Header { get; }
    }
}
