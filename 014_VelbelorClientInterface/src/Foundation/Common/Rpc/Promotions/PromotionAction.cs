// Written for the callers in 014 (no file held it): what a button of a promotion or update wall
// does: its name (tracked) and the address it opens, if any.
using System;

namespace Foundation.Common.Rpc.Promotions
{
    public class PromotionAction
    {
        public string Name { get; set; }

        public Uri Url { get; set; }
    }
}
