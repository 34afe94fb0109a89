/*
 * Fluent builder around a single FilteringRule. Each With method sets one property and returns the
 * same builder, so calls can be chained. The rule starts with ProtocolType Unknown, which
 * FilteringRule.ToString treats as unset. Build stamps the weight and returns the builder's own
 * rule instance, not a copy. Any With call after Build therefore changes the rule already
 * returned, and calling Build again returns that same object.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules
{
    internal sealed class FilteringRuleBuilder : IFilteringRuleBuilder
    {
        private readonly FilteringRule rule;

        /// <summary>
        /// Private, so Create is the only way to get a builder.
        /// </summary>
        private FilteringRuleBuilder(string source, string description)
        {
            rule = new FilteringRule(source, description)
            {
                ProtocolType = ProtocolType.Unknown
            };
        }

        public static IFilteringRuleBuilder Create(string source, string description)
        {
            return new FilteringRuleBuilder(source, description);
        }

        public IFilteringRuleBuilder WithProtocol(ProtocolType protocolType)
        {
            rule.ProtocolType = protocolType;
            return this;
        }

        public IFilteringRuleBuilder WithAddressFamily(AddressFamily addressFamily)
        {
            rule.AddressFamily = addressFamily;
            return this;
        }

        public IFilteringRuleBuilder WithProcessId(int processId)
        {
            rule.ProcessId = processId;
            return this;
        }

        public IFilteringRuleBuilder WithDirection(FilteringRuleDirection direction)
        {
            rule.Direction = direction;
            return this;
        }

        /// <summary>
        /// Replaces any earlier port list rather than appending. WithLocalPorts(80, 443) followed
        /// by WithLocalPort(22) leaves only 22.
        /// </summary>
        public IFilteringRuleBuilder WithLocalPort(int localPort)
        {
            rule.LocalPorts = ImmutableArray.Create(localPort);
            return this;
        }

        public IFilteringRuleBuilder WithLocalPorts(params int[] localPorts)
        {
            return WithLocalPorts(localPorts.AsEnumerable());
        }

        /// <summary>
        /// CreateRange copies the sequence, so later changes to the source collection do not reach
        /// the rule.
        /// </summary>
        public IFilteringRuleBuilder WithLocalPorts(IEnumerable<int> localPorts)
        {
            rule.LocalPorts = ImmutableArray.CreateRange(localPorts);
            return this;
        }

        /// <summary>
        /// Replaces any earlier remote port list with this single port, just as WithLocalPort does.
        /// </summary>
        public IFilteringRuleBuilder WithRemotePort(int remotePort)
        {
            rule.RemotePorts = ImmutableArray.Create(remotePort);
            return this;
        }

        public IFilteringRuleBuilder WithRemotePorts(params int[] remotePorts)
        {
            return WithRemotePorts(remotePorts.AsEnumerable());
        }

        public IFilteringRuleBuilder WithRemotePorts(IEnumerable<int> remotePorts)
        {
            rule.RemotePorts = ImmutableArray.CreateRange(remotePorts);
            return this;
        }

        /// <summary>
        /// Wraps the address with IPNetworkPrefix.CreateDirect and then behaves like
        /// WithLocalIPNetworkPrefix.
        /// </summary>
        public IFilteringRuleBuilder WithLocalIPAddress(IPAddress localAddress)
        {
            return WithLocalIPNetworkPrefix(IPNetworkPrefix.CreateDirect(localAddress));
        }

        public IFilteringRuleBuilder WithLocalIPNetworkPrefix(IPNetworkPrefix localAddressPrefix)
        {
            rule.LocalNetworkPrefix = localAddressPrefix;
            return this;
        }

        public IFilteringRuleBuilder WithRemoteIPAddress(IPAddress remoteAddress)
        {
            return WithRemoteIPNetworkPrefix(IPNetworkPrefix.CreateDirect(remoteAddress));
        }

        public IFilteringRuleBuilder WithRemoteIPNetworkPrefix(IPNetworkPrefix remoteAddressPrefix)
        {
            rule.RemoteNetworkPrefix = remoteAddressPrefix;
            return this;
        }

        public IFilteringRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags)
        {
            rule.FilteringFlags = filteringFlags;
            return this;
        }

        public IFilteringRuleBuilder WithProcessName(string processName)
        {
            rule.ProcessName = processName;
            return this;
        }

        /// <summary>
        /// Returns the same instance the builder keeps mutating.
        /// </summary>
        public FilteringRule Build(int weight)
        {
            rule.Weight = weight;
            return rule;
        }
    }
}
