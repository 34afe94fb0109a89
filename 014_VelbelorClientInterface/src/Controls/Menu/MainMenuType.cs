namespace Velbelor.Client.Interface.Controls.Menu
{
    /// <summary>
    /// Represents Main Menu types
    /// </summary>
    public enum MainMenuType
    {
        /// <summary>
        /// Unknown type of menu item
        /// </summary>
        None,
        /// <summary>
        /// Home type of menu
        /// </summary>
        Home,
        /// <summary>
        /// Account type of menu
        /// </summary>
        Account,
        /// <summary>
        /// Support type of menu
        /// </summary>
        Support,
        /// <summary>
        /// Settings type of menu
        /// </summary>
        Settings
    }
}
