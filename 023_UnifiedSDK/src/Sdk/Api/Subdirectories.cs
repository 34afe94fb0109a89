/*
 * Holds one subdirectory name for each of five components: NetFilterApi, OpenVpn, Hydra, Wireguard
 * and Base. Default gives each component a folder named after it, while the single-argument
 * constructor puts all five in one shared folder.
 */
namespace Sdk.Api
{
    internal sealed class Subdirectories
    {
        internal static readonly Subdirectories Default =
            new Subdirectories("NetFilterApi", "OpenVpn", "Hydra", "Wireguard", "Base");

        /// <summary>
        /// Arguments are stored without null or empty checks, and the private setters mean the
        /// values cannot change from outside after construction.
        /// </summary>
        public Subdirectories(string netFilterApiSubdirectory, string openVpnSubdirectory,
            string hydraSubdirectory, string wireguardSubdirectory, string baseSubdirectory)
        {
            NetFilterApiSubdirectory = netFilterApiSubdirectory;
            OpenVpnSubdirectory = openVpnSubdirectory;
            HydraSubdirectory = hydraSubdirectory;
            WireguardSubdirectory = wireguardSubdirectory;
            BaseSubdirectory = baseSubdirectory;
        }

        /// <summary>
        /// For example, new Subdirectories("bin") gives "bin" for all five properties.
        /// </summary>
        public Subdirectories(string subdirectory) : this(subdirectory, subdirectory, subdirectory, subdirectory, subdirectory)
        {
        }

        public string NetFilterApiSubdirectory { get; private set; }

        public string OpenVpnSubdirectory { get; private set; }

        public string HydraSubdirectory { get; private set; }

        public string WireguardSubdirectory { get; private set; }

        public string BaseSubdirectory { get; private set; }
    }
}
