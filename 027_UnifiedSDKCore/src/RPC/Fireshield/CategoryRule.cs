/*
 * Lists the domains that belong to one category, given by its name.
 */
using System.Collections.Generic;

namespace UnifiedSDK.Core.RPC.Fireshield
{
    public class CategoryRule
    {
        public string CategoryName { get; set; }
        public List<string> Domains { get; set; }
    }
}
