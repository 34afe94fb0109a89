/*
 * XML-serializable list of service names to remove later. TryAdd ignores empty names and
 * duplicates.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;

namespace UnifiedSDK.Tunnel.Model.Common.Storages
{
    [Serializable]
    public sealed class ServicesStorage
    {
        [XmlElement(ElementName = "Service")]
        public Collection<string> Services { get; private set; } = [];

        internal void TryAdd(string serviceName)
        {
            if (!string.IsNullOrEmpty(serviceName))
            {
                if (!Services.Contains(serviceName))
                {
                    Services.Add(serviceName);
                }
            }
        }

        internal void Remove(string serviceName)
        {
            _ = Services.Remove(serviceName);
        }

        internal void RemoveServices(SdkConfiguration sdkConfiguration, ILogger logger)
        {
            // Adds the name from WireguardServiceName so it is always tried, removes duplicates,
            // and iterates a copy because Remove changes Services.
            foreach (string service in Services.Concat([sdkConfiguration.WireguardServiceName]).Distinct().ToList())
            {
                try
                {
                    Service.Remove(service, false);
                    Remove(service);
                }
                catch (Exception ex)
                {
                    // A service that cannot be removed is logged and stays recorded for a later
                    // attempt, and the loop continues with the next one.
                    logger?.LogWarning(ex, $"Cannot remove service '{service}'");
                }
            }
        }
    }
}
