// Written for the callers in 014 (no file held it).
using Prism.Regions;

namespace Vpn.Client.Interface.Extensions
{
    public static class NavigationParametersExtensions
    {
        /// <summary>The value under the key, or the type's default when the key is absent.</summary>
        public static T GetOrDefault<T>(this NavigationParameters parameters, string key) =>
            parameters != null && parameters.TryGetValue(key, out T value) ? value : default;
    }
}
