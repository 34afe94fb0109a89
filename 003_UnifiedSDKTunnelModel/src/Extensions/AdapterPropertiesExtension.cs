/*
 * Changes per-adapter IP settings through WMI. Each method finds the
 * Win32_NetworkAdapterConfiguration instances whose MAC address matches the interface's physical
 * address, then invokes one WMI method on them: SetDNSServerSearchOrder or SetIPConnectionMetric.
 * Only IP-enabled instances are considered. If no instance matches, nothing is changed and no
 * error is raised. The output object from InvokeMethod is not read.
 */
using System.Management;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class AdapterPropertiesExtension
    {
        /// <summary>
        /// Sets the DNS server search order for a System.Net.NetworkInformation.NetworkInterface
        /// </summary>
        /// <param name="networkInterface">Interface to set DNS servers for.</param>
        /// <param name="dns">Comma-separated string of DNS servers</param>
        public static void SetDns(this NetworkInterface networkInterface, string dns)
        {
#pragma warning disable CA1416
            // PhysicalAddress.ToString gives hex digits with no separators, which is the form the
            // WMI MAC address is reduced to below.
            PhysicalAddress _TunnelAddress = networkInterface.GetPhysicalAddress();
            string _TunnelAddressString = _TunnelAddress.ToString();

            using (ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                ManagementObjectCollection managementCol = managementClass.GetInstances();

                foreach (ManagementObject managementObj in managementCol)
                {
                    if ((bool)managementObj["IPEnabled"])
                    {
                        // Colons are removed so "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E" before
                        // the exact, case-sensitive comparison with the interface address.
                        string address = ((string)(managementObj["MACAddress"])).Replace(":", string.Empty);
                        if (address != _TunnelAddressString) 
                            continue;
                        
                        // Set the new DNS-server array.
                        ManagementBaseObject inputDns = managementObj.GetMethodParameters("SetDNSServerSearchOrder");
                        inputDns["DNSServerSearchOrder"] = dns.Split(',');
                        // The null third argument means no invoke options.
                        managementObj.InvokeMethod("SetDNSServerSearchOrder", inputDns, null);
                    }
                }
            }
#pragma warning restore CA1416
        }
        /// <summary>
        /// Set the metric of Network Interface.
        /// </summary>
        /// <param name="networkInterface">Network Interface</param>
        /// <param name="metric">New metric</param>
        public static void SetMetric(this NetworkInterface networkInterface, int metric)
        {
#pragma warning disable CA1416
            // Same MAC lookup as SetDns, so the same matching rules apply.
            PhysicalAddress _TunnelAddress = networkInterface.GetPhysicalAddress();
            string _TunnelAddressString = _TunnelAddress.ToString();

            using (ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                ManagementObjectCollection managementCol = managementClass.GetInstances();

                foreach (ManagementObject managementObj in managementCol)
                {
                    if ((bool)managementObj["IPEnabled"])
                    {
                        string address = ((string)(managementObj["MACAddress"])).Replace(":", string.Empty);
                        if (address != _TunnelAddressString) continue;

                        ManagementBaseObject inputMetric = managementObj.GetMethodParameters("SetIPConnectionMetric");
                        // The same metric is written to every matching IP-enabled instance.
                        inputMetric["IPConnectionMetric"] = metric;
                        managementObj.InvokeMethod("SetIPConnectionMetric", inputMetric, null);
                    }
                }
            }
#pragma warning restore CA1416
        }
    }
}
