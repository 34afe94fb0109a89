// Written for the callers in 014 (no file held it): the plans offered when the backend gives none.
using System.Collections.Generic;

namespace Vpn.Client.Services.Subscription
{
    public interface IDefaultProductsProvider
    {
        IReadOnlyCollection<ProductInfo> DefaultProducts { get; }
    }
}
