using System.Collections.Generic;

namespace Foundation.Common.Data
{
	internal static class DictionaryExtensions
	{
		/// <summary>
		/// Returns a new dictionary with the entries of both; on a key in both, the value of
		/// <paramref name="other"/> wins when <paramref name="overwrite"/> is set, else the value of
		/// <paramref name="source"/> stays.
		/// </summary>
		public static IReadOnlyDictionary<TKey, TValue> Merge<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> source, IReadOnlyDictionary<TKey, TValue>? other, bool overwrite = true)
			where TKey : notnull
		{
			var result = new Dictionary<TKey, TValue>();

			foreach (var pair in source)
			{
				result[pair.Key] = pair.Value;
			}

			if (other is not null)
			{
				foreach (var pair in other)
				{
					if (overwrite || !result.ContainsKey(pair.Key))
					{
						result[pair.Key] = pair.Value;
					}
				}
			}

			return result;
		}
	}
}
