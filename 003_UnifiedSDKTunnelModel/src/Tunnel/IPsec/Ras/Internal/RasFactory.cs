/*
 * Creates the RAS collaborators, each call returning a new instance. The entry catalog's phonebook
 * is rasphone.pbk in a folder named after the given product under the user's temp path, so each
 * product name gets its own phonebook.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
    internal sealed class RasFactory : IRasFactory
    {
        public IConnectionWatcher CreateConnectionWatcher()
        {
            return new ConnectionWatcher();
        }

        public IDialer CreateDialer()
        {
            return new Dialer();
        }

        public IConnectionCatalog CreateConnectionCatalog()
        {
            return new ConnectionCatalog();
        }

        public IEntryCatalog CreateEntryCatalog(string productPrimaryCanonicalName)
        {
            var tempDir = System.IO.Path.GetTempPath();
            // The folder path is only composed here; nothing in this method creates it.
            var productDir = System.IO.Path.Combine(tempDir, productPrimaryCanonicalName);

            var phoneBookPath = System.IO.Path.Combine(productDir, "rasphone.pbk");
            
            return new EntryCatalog(phoneBookPath);
        }
    }
}
