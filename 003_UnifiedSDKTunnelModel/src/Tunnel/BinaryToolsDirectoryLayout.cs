/*
 * Holds the subdirectory names where the NetFilter, OpenVPN, Hydra and WireGuard tool binaries
 * sit, plus a base subdirectory. The values are set once by a constructor and have private
 * setters.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    internal sealed class BinaryToolsDirectoryLayout
    {
        public BinaryToolsDirectoryLayout(string netFilterApiSubdirectory, string openVpnSubdirectory, string hydraSubdirectory, string wireguardSubdirectory, string baseDirectory)
        {
            this.NetFilterApiSubdirectory = netFilterApiSubdirectory;
            this.OpenVpnSubdirectory = openVpnSubdirectory;
            this.HydraSubdirectory = hydraSubdirectory;
            this.WireguardSubdirectory = wireguardSubdirectory;
            this.BaseSubdirectory = baseDirectory;
        }

        /// <summary>
        /// Uses one subdirectory for every tool and for the base, so all binaries resolve to the
        /// same folder.
        /// </summary>
        public BinaryToolsDirectoryLayout(string subdirectory)
            : this(subdirectory, subdirectory, subdirectory, subdirectory, subdirectory)
        {
        }

        public string NetFilterApiSubdirectory { get; private set; }

        public string OpenVpnSubdirectory { get; private set; }

        public string HydraSubdirectory { get; private set; }

        public string WireguardSubdirectory { get; private set; }

        public string BaseSubdirectory { get; private set; }

        /// <summary>
        /// Puts each tool under its own folder below "Executable", and "Executable" itself serves
        /// as the base.
        /// </summary>
        internal static readonly BinaryToolsDirectoryLayout Default = new BinaryToolsDirectoryLayout(@"Executable\NetFilter", @"Executable\OpenVpn", @"Executable\Hydra", @"Executable\Wireguard", "Executable");
    }
}
