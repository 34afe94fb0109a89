/*
 * Declares a contract whose one method returns a read-only dictionary of objects keyed by string.
 */
using System.Collections.Generic;

namespace Foundation.Sentry
{
    interface IPropertiesProvider
    {
        IReadOnlyDictionary<string, object> GetProperties();
    }
}
