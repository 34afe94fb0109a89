using System.Collections.Generic;
using System.Linq;

namespace Foundation.Common.Extensions
{
	internal static class EnumerableExtensions
	{
		/// <summary>
		/// Enumerates the source once and keeps the items in a list that cannot be changed.
		/// </summary>
		public static IReadOnlyList<T> ToReadOnlyList<T>(this IEnumerable<T> source)
		{
			return source.ToList().AsReadOnly();
		}
	}
}
