/*
 * Is a fluent builder for a FilteringRule: each With call returns the builder for chaining, and
 * Build takes an Int32 weight to produce the rule. The setters cover protocol, family, process,
 * direction, local and remote ports, local and remote addresses or prefixes, and flags, which
 * parallels the fields of NF_RULE and NF_RULE_EX.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    internal interface IFilteringRuleBuilder
    {
        /// <summary>
        /// ProtocolType.Tcp is 6 and ProtocolType.Udp is 17, the same numbers that the protocol
        /// field of the native rule uses.
        /// </summary>
        IFilteringRuleBuilder WithProtocol(ProtocolType protocolType);

        IFilteringRuleBuilder WithAddressFamily(AddressFamily protocolFamily);

        IFilteringRuleBuilder WithProcessId(Int32 processId);

        IFilteringRuleBuilder WithDirection(FilteringRuleDirection direction);

        /// <summary>
        /// The native rule structs store ports as UInt16, so only values from 0 to 65535 can be
        /// represented there, even though these setters take Int32.
        /// </summary>
        IFilteringRuleBuilder WithLocalPort(Int32 localPort);

        IFilteringRuleBuilder WithLocalPorts(params Int32[] localPorts);

        IFilteringRuleBuilder WithLocalPorts(IEnumerable<Int32> localPorts);

        IFilteringRuleBuilder WithRemotePort(Int32 remotePort);

        IFilteringRuleBuilder WithRemotePorts(params Int32[] remotePorts);

        IFilteringRuleBuilder WithRemotePorts(IEnumerable<Int32> remotePorts);

        IFilteringRuleBuilder WithLocalIPAddress(IPAddress localAddress);

        IFilteringRuleBuilder WithLocalIPNetworkPrefix(IPNetworkPrefix localAddressPrefix);

        IFilteringRuleBuilder WithRemoteIPAddress(IPAddress remoteAddress);

        IFilteringRuleBuilder WithRemoteIPNetworkPrefix(IPNetworkPrefix remoteAddressPrefix);

        IFilteringRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags);

        IFilteringRuleBuilder WithProcessName(String processName);

        FilteringRule Build(Int32 weight);
    }
}
