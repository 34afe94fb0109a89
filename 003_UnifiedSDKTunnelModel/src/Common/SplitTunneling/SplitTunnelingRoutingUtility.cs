/*
 * Holds the shared route lifetime and turns domain masks into regex patterns.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Common.SplitTunneling
{
    internal static class SplitTunnelingRoutingUtility
    {
        public static readonly TimeSpan RouteTtl = TimeSpan.FromMinutes(10);

        public static string GetRegexPatternForDomainMask(string domainMask)
        {
            // For example, "*.example.com" becomes ^([A-Z0-9-]+\.|)example\.com$, which matches
            // the bare domain or the domain with one extra label. The character class is
            // upper-case only, so lower-case names match only under a case-insensitive comparison.
            return "^" + domainMask
                .Replace("*.", "*", StringComparison.Ordinal)
                .Replace(".", "\\.", StringComparison.Ordinal)
                .Replace("*", "([A-Z0-9-]+\\.|)", StringComparison.Ordinal) + "$";
        }
    }
}
