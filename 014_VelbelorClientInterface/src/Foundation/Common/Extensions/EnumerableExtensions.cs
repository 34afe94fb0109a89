// Written for the callers in 014 (no file held it).
using System.Collections.Generic;
using System.Linq;

namespace Foundation.Common.Extensions
{
    public static class EnumerableExtensions
    {
        public static IReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source) => source.ToList().AsReadOnly();
    }
}
