/*
 * Holds XML-persisted sub-storages for Wintun adapters, bypass and route-via-VPN domain routes,
 * services and IPsec in one file. Load reads that file and migrates older separate files into it.
 * ClearAfterCrash runs each sub-storage's cleanup and then saves.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Common.SplitTunneling;
using IOPath = System.IO.Path;

namespace UnifiedSDK.Tunnel.Model.Common.Storages
{
    [Serializable]
    public sealed class CrashStorage : FileStorage
    {
        [XmlElement("WintunAdapterStorage")]
        public WintunAdapterStorage WintunAdapters { get; set; } = new WintunAdapterStorage();

        [XmlElement("BypassDomainsRoutes")]
        public DomainRoutesStorage BypassStorage { get; set; } = new DomainRoutesStorage();

        [XmlElement("RouteViaVpnDomainsRoutes")]
        public DomainRoutesStorage RouteViaStorage { get; set; } = new DomainRoutesStorage();
        [XmlElement("Services")]
        public ServicesStorage Services { get; set; } = new ServicesStorage();
        [XmlElement("IPsec")]
        public IPsecStorage IPsec { get; set; } = new IPsecStorage();
        /// <summary>
        /// When storage.xml is absent, the Wintun storage and both domain route storages are read
        /// from their older separate files through LoadOrDefault, and those files are then deleted.
        /// Services and IPsec have no older file and keep what the combined load produced.
        /// </summary>
        internal static CrashStorage Load(SdkConfiguration config, ILogger<CrashStorage> logger)
        {
            var result = Load<CrashStorage>(config.CrashStorageFilePath, logger);

            if (!System.IO.File.Exists(config.CrashStorageFilePath))
            {
                result.WintunAdapters = LoadOrDefault<WintunAdapterStorage>(config.WintunStorageFilePath);
                result.BypassStorage = LoadOrDefault<DomainRoutesStorage>(config.DomainByPassFilePath);
                result.RouteViaStorage = LoadOrDefault<DomainRoutesStorage>(config.DomainRouteViaVpnFilePath);

                TryRemoveFile(config.WintunStorageFilePath, logger);
                TryRemoveFile(config.DomainByPassFilePath, logger);
                TryRemoveFile(config.DomainRouteViaVpnFilePath, logger);
            }

            // Applied on every load path, whether the adapters came from storage.xml, an older
            // file or a fresh instance.
            result.WintunAdapters.EnsureDefaultValue();

            return result;
        }

        /// <summary>
        /// Cleanup runs in a fixed order: services, both route sets, registry network list and
        /// TCP/IP parameters, then IPsec. Save comes last so the file records the state after every
        /// step.
        /// </summary>
        internal void ClearAfterCrash(SdkConfiguration sdkConfiguration)
        {
            Services.RemoveServices(sdkConfiguration, Logger);
            BypassStorage.CleanAllRoutes(Logger);
            RouteViaStorage.CleanAllRoutes(Logger);
            WintunAdapters.ClearRegistryNetworkList(Logger);
            WintunAdapters.ClearRegistryTcpipParameters(Logger);
            IPsec.HangUpConnections(sdkConfiguration, Logger);
            Save();
        }
    }
}
