/*
 * Fluent builder for one BindingRule. The constructor creates the rule with ProtocolType Unknown.
 * Each With method sets one property on that rule and returns the builder, so calls can be
 * chained, and when a property is set twice the last call wins. Build returns that same instance
 * without copying. Calls to With after Build change the rule already handed out, and a second
 * Build returns the same object.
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
    internal sealed class BindingRuleBuilder : IBindingRuleBuilder
    {
        private readonly BindingRule rule;

        internal BindingRuleBuilder(string source)
        {
            // Unknown is set explicitly because default(ProtocolType) is IP (0), which is a
            // concrete protocol.
            rule = new BindingRule(source)
            {
                ProtocolType = ProtocolType.Unknown
            };
        }

        public IBindingRuleBuilder WithProtocol(ProtocolType protocolType)
        {
            rule.ProtocolType = protocolType;
            return this;
        }

        public IBindingRuleBuilder WithAddressFamily(AddressFamily protocolFamily)
        {
            rule.AddressFamily = protocolFamily;
            return this;
        }

        public IBindingRuleBuilder WithProcessId(int processId)
        {
            rule.ProcessId = processId;
            return this;
        }

        public IBindingRuleBuilder WithProcessName(string processName)
        {
            rule.ProcessName = processName;
            return this;
        }

        public IBindingRuleBuilder WithLocalPort(int localPort)
        {
            // This replaces the whole port list with one port, so a later WithLocalPort or
            // WithLocalPorts discards earlier ports.
            rule.LocalPorts = ImmutableArray.Create(localPort);
            return this;
        }

        public IBindingRuleBuilder WithLocalPorts(params int[] localPorts)
        {
            // The params array goes to the enumerable overload, whose CreateRange copies it, so
            // later changes to the caller's array do not reach the rule.
            return WithLocalPorts(localPorts.AsEnumerable());
        }

        public IBindingRuleBuilder WithLocalPorts(IEnumerable<int> localPorts)
        {
            rule.LocalPorts = ImmutableArray.CreateRange(localPorts);
            return this;
        }

        public IBindingRuleBuilder WithNewLocalPort(int localPort)
        {
            rule.NewLocalPort = localPort;
            return this;
        }

        public IBindingRuleBuilder WithLocalIPAddress(IPAddress localAddress)
        {
            // Writes the same LocalNetworkPrefix property as WithLocalIPNetworkPrefix, so
            // whichever of the two is called last decides the prefix.
            return WithLocalIPNetworkPrefix(IPNetworkPrefix.CreateDirect(localAddress));
        }

        public IBindingRuleBuilder WithNewLocalIPAddress(IPAddress localAddress)
        {
            rule.NewLocalIPAddress = localAddress;
            return this;
        }

        public IBindingRuleBuilder WithLocalIPNetworkPrefix(IPNetworkPrefix localAddressPrefix)
        {
            rule.LocalNetworkPrefix = localAddressPrefix;
            return this;
        }

        public IBindingRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags)
        {
            rule.FilteringFlags = filteringFlags;
            return this;
        }

        public BindingRule Build()
        {
            // Returns the builder's own instance, so any later With call changes this rule too.
            return rule;
        }
    }
}
