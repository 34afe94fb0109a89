/*
 * Supplies a case-insensitive ordinal string equality comparer for hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace UnifiedSDK.Tunnel.Model.Common
{
    internal static class StringComparerHelper
    {
        /// <summary>
        /// Returns a new comparer on each read.
        /// </summary>
        public static OrdinalNoCaseComparer OrdinalNoCase => new OrdinalNoCaseComparer();

        internal sealed class OrdinalNoCaseComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// Equals and GetHashCode both use OrdinalIgnoreCase, so "Tunnel" and "TUNNEL" compare
            /// equal and hash alike. GetHashCode must not receive null.
            /// </summary>
            public bool Equals(string? x, string? y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
            public int GetHashCode([DisallowNull] string obj) => obj.GetHashCode(StringComparison.OrdinalIgnoreCase);
        }
    }
}
