/*
 * Turns one BindingRule into native NF_BINDING_RULE values. The fields shared by every entry are
 * filled once, then one entry is produced per local port. Ports are written in network byte order
 * and the process name is lowercased.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
    internal sealed class NetFilterSdkBindingRuleConverter : IBindingRuleConverter<NF_BINDING_RULE>
    {
        public NF_BINDING_RULE[] Convert(BindingRule rule)
        {
            // Unknown protocol becomes IP. A null prefix address or new local address gives a null
            // byte array.
            var baseRule = new NF_BINDING_RULE
            {
                filteringFlag = (uint)rule.FilteringFlags,
                ip_family = (ushort)rule.AddressFamily,
                protocol = rule.ProtocolType == ProtocolType.Unknown ? (int)ProtocolType.IP : (int)rule.ProtocolType,
                localIpAddress = rule.LocalNetworkPrefix.Prefix?.GetAddressBytes(),
                localIpAddressMask = rule.LocalNetworkPrefix.GetSubnetMaskBytes(),
                newLocalIpAddress = rule.NewLocalIPAddress?.GetAddressBytes(),
                processId = (uint)rule.ProcessId,
                processName = rule.ProcessName?.ToLowerInvariant(),
                newLocalPort = (ushort)IPAddress.HostToNetworkOrder((short)rule.NewLocalPort)
            };

            // With no local ports, a single entry is returned with localPort left at its default.
            if (rule.LocalPorts.IsEmpty)
            {
                return new[]
                {
                    baseRule,
                };
            }

            return rule.LocalPorts.Select(localPort =>
            {
                var localRule = baseRule;
                // Ports of zero or less leave localPort as in the base entry. The short cast keeps
                // the bits, so port 443 (0x01BB) becomes 0xBB01 on a little-endian host, and 50000
                // wraps negative but swaps correctly.
                if (localPort > 0)
                {
                    localRule.localPort = (ushort)IPAddress.HostToNetworkOrder((short)localPort);
                }
                return localRule;
            }).ToArray();
        }
    }
}
