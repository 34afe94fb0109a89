namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    /// <summary>
    /// Manages dial entries by profile name. AddVpnEntry returns the entry it creates, and
    /// TryGetEntry returns false when no entry has that name.
    /// </summary>
    internal interface IEntryCatalog
    {
        /// <summary>
        /// Adds the vpn entry.
        /// </summary>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="serverAddress">The server address.</param>
        /// <param name="addDefaultRoutes">if set to <c>true</c> [add default routes].</param>
        /// <returns>The entry.</returns>
        IEntry AddVpnEntry(string profileName, string deviceName, System.Uri serverAddress, bool addDefaultRoutes);
        /// <summary>
        /// Tries the get entry.
        /// </summary>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="entry">The entry.</param>
        /// <returns><c>true</c> if the entry was found, <c>false</c> otherwise.</returns>
        bool TryGetEntry(string profileName, out IEntry entry);
        /// <summary>
        /// Removes the entry.
        /// </summary>
        /// <param name="profileName">Name of the profile.</param>
        void RemoveEntry(string profileName);
    }
}
