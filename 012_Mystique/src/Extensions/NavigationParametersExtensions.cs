using Prism.Regions;

namespace Mystique.Extensions
{
	public static class NavigationParametersExtensions
	{
		/// <summary>
		/// The value under key as a T, or default(T) when the parameters or the key are missing.
		/// </summary>
		public static T GetOrDefault<T>(this NavigationParameters parameters, string key)
		{
			if (parameters != null && parameters.TryGetValue(key, out T value))
			{
				return value;
			}

			return default;
		}
	}
}
