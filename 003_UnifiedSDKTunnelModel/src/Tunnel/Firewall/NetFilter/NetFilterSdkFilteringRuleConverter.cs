/*
 * Translates one firewall rule into the native NF_RULE_EX form used by the driver. It first fills
 * in all the fields the rule shares. Then it emits one entry per port, or per local/remote port
 * pair, because each native entry holds at most one local and one remote port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
  internal sealed class NetFilterSdkFilteringRuleConverter : IFilteringRuleConverter<NF_RULE_EX>
  {
    public IEnumerable<NF_RULE_EX> Convert(FilteringRule rule)
    {
      // ProtocolType.Unknown becomes ProtocolType.IP, which is 0. A null network prefix leaves the
      // address field null.
      var result = new NF_RULE_EX()
      {
        filteringFlag = (uint)rule.FilteringFlags,
        direction = (byte)rule.Direction,
        ip_family = (ushort)rule.AddressFamily,
        protocol = rule.ProtocolType == ProtocolType.Unknown ? (int)ProtocolType.IP : (int)rule.ProtocolType,
        localIpAddress = rule.LocalNetworkPrefix.Prefix?.GetAddressBytes(),
        localIpAddressMask = rule.LocalNetworkPrefix.GetSubnetMaskBytes(),
        remoteIpAddress = rule.RemoteNetworkPrefix.Prefix?.GetAddressBytes(),
        remoteIpAddressMask = rule.RemoteNetworkPrefix.GetSubnetMaskBytes(),
        processId = (uint)rule.ProcessId,
        processName = rule.ProcessName?.ToLowerInvariant(), // process name must be lower-cased.
      };

      // With no ports, a single entry is returned and its port fields are left unset.
      if (rule.LocalPorts.IsEmpty && rule.RemotePorts.IsEmpty)
      {
        return new NF_RULE_EX[1] { result };
      }

      NF_RULE_EX CreateRule(int localPort, int remotePort)
      {
        var p = result;
        if (localPort > 0)
        {
          // Ports are stored in network byte order. For example, 443 (0x01BB) becomes 0xBB01 on a
          // little-endian host. Values above 32767 wrap when cast to short, but the ushort cast
          // keeps the same bits. A port of 0 leaves the field unset.
          p.localPort = (ushort)IPAddress.HostToNetworkOrder((short)localPort);
        }

        if (remotePort > 0)
        {
          p.remotePort = (ushort)IPAddress.HostToNetworkOrder((short)remotePort);
        }

        return p;
      }

      if (rule.LocalPorts.Any() &&
          rule.RemotePorts.IsEmpty)
      {
        // The Select results are lazy, so entries are built only when the caller enumerates them.
        return rule.LocalPorts.Select(x => CreateRule(x, 0));
      }
      else if (rule.LocalPorts.IsEmpty &&
          rule.RemotePorts.Any())
      {
        return rule.RemotePorts.Select(x => CreateRule(0, x));
      }

      // Builds the cross product, pairing every local port with every remote port.
      return rule.LocalPorts.SelectMany(x => rule.RemotePorts.Select(y => CreateRule(x, y)));
    }
  }
}
