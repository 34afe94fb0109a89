/*
 * Argument guards that throw ArgumentNullException for a null value, or ArgumentException for a
 * string that is null, empty or, in the whitespace variant, only whitespace.
 */
using System;

namespace Mystique.Shared
{
	internal class Check
	{
		internal static void NotNull<T>(T value, string parameterName)
		{
			if (value == null)
			{
				throw new ArgumentNullException(parameterName);
			}
		}

		internal static void IsNullOrWhiteSpace(string value, string parameterName)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				throw new ArgumentException(parameterName);
			}
		}

		internal static void IsNullOrEmpty(string value, string parameterName)
		{
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentException(parameterName);
			}
		}
	}
}
