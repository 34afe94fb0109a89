// Written for the callers in 014 (no file held it): named values of a tracking event, filled by a
// collection initializer.
using System.Collections.Generic;

namespace Foundation.Common.Data
{
    public class DynamicBag : Dictionary<string, object>
    {
    }
}
