/*
 * XML-serializable list of RAS connection names to hang up later. TryAdd adds no empty names and
 * no duplicates.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec;

namespace UnifiedSDK.Tunnel.Model.Common.Storages
{
    [Serializable]
    public sealed class IPsecStorage
    {
        [XmlElement(ElementName = "Service")]
        public Collection<string> Connections { get; private set; } = [];

        internal void TryAdd(string entryName)
        {
            if (!string.IsNullOrEmpty(entryName))
            {
                if (!Connections.Contains(entryName))
                {
                    Connections.Add(entryName);
                }
            }
        }

        internal void Remove(string entryName)
        {
            _ = Connections.Remove(entryName);
        }

        internal void HangUpConnections(SdkConfiguration sdkConfiguration, ILogger logger)
        {
            // Adds the configured IPsec adapter name so it is always tried, removes duplicates,
            // and iterates a copy because Remove changes Connections. A connection that fails to
            // hang up stays recorded, and the loop goes on.
            foreach (string connection in Connections.Concat([sdkConfiguration.IPsecAdapterName]).Distinct().ToList())
            {
                try
                {
                    // Blocks until the asynchronous hang-up finishes.
                    IPsecTunnel.HangUpRasConnection(connection).GetAwaiter().GetResult();
                    Remove(connection);
                }
                catch (Exception ex)
                {
                    logger?.LogWarning(ex, $"Cannot hang up RAS connection '{connection}'");
                }
            }
        }
    }
}
