namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    /// <summary>
    /// Creates the RAS objects. The dialer and watcher are IDisposable, so the caller owns them and
    /// disposes them.
    /// </summary>
    internal interface IRasFactory
    {
        /// <summary>
        /// Creates the connection watcher.
        /// </summary>
        /// <returns>IConnectionWatcher.</returns>
        IConnectionWatcher CreateConnectionWatcher();
        /// <summary>
        /// Creates the dialer.
        /// </summary>
        /// <returns>IDialer.</returns>
        IDialer CreateDialer();
        /// <summary>
        /// Creates the connection catalog.
        /// </summary>
        /// <returns>IConnectionCatalog.</returns>
        IConnectionCatalog CreateConnectionCatalog();
        /// <summary>
        /// Creates the entry catalog.
        /// </summary>
        /// <param name="productPrimaryCanonicalName">Name of the product primary canonical.</param>
        /// <returns>IEntryCatalog.</returns>
        IEntryCatalog CreateEntryCatalog(string productPrimaryCanonicalName);
    }
}
