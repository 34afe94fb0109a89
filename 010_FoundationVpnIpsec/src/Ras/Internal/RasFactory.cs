/*
 * Creates the RAS helper objects, returning a new instance on each call. The entry catalog uses
 * authrasbook.pbk in a temp-directory subfolder named after the product's primary canonical name,
 * and it rereads that file each time one is created.
 */
using System.IO;
using Foundation.Annotations;
using Foundation.Sdk;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    internal sealed class RasFactory : IRasFactory
    {
        private readonly IProductInstance _productInstance;

        public RasFactory(IProductInstance productInstance)
        {
            Check.NotNull(productInstance, nameof(productInstance));
            _productInstance = productInstance;
        }

        public IConnectionWatcher CreateConnectionWatcher() => new ConnectionWatcher();

        public IDialer CreateDialer() => new Dialer();

        public IConnectionCatalog CreateConnectionCatalog() => new ConnectionCatalog();

        public IEntryCatalog CreateEntryCatalog() => new EntryCatalog(Path.Combine(Path.GetTempPath(), _productInstance.PrimaryCanonicalName, "authrasbook.pbk"));
    }
}
