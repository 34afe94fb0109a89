using System.IO;
using System.Reflection;

namespace UnifiedSDK.Tunnel.Properties
{
    /// <summary>
    /// The default Hydra and fireshield configurations, embedded from hydra.json and fireshield.json.
    /// </summary>
    internal static class Resources
    {
        internal static string hydra => Read("hydra.json");

        internal static string fireshield => Read("fireshield.json");

        private static string Read(string name)
        {
            using var stream = typeof(Resources).Assembly.GetManifestResourceStream(typeof(Resources).Namespace + "." + name);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}
