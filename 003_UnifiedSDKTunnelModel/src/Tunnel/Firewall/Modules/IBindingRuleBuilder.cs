/*
 * Is a fluent builder for a BindingRule: each With call returns the builder so calls chain, and
 * Build ends the chain. The setters parallel the fields of NF_BINDING_RULE, including the new
 * local address and port that a binding rule carries besides its match fields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    internal interface IBindingRuleBuilder
    {
        IBindingRuleBuilder WithProtocol(ProtocolType protocolType);

        IBindingRuleBuilder WithAddressFamily(AddressFamily protocolFamily);

        IBindingRuleBuilder WithProcessId(Int32 processId);

        IBindingRuleBuilder WithProcessName(String processName);

        IBindingRuleBuilder WithLocalPort(Int32 localPort);


        /// <summary>
        /// An int[] argument, or a list of values such as WithLocalPorts(80, 443), binds to this
        /// overload; a List&lt;int&gt; binds to the IEnumerable overload below.
        /// </summary>
        IBindingRuleBuilder WithLocalPorts(params Int32[] localPorts);

        IBindingRuleBuilder WithLocalPorts(IEnumerable<Int32> localPorts);

        IBindingRuleBuilder WithNewLocalPort(Int32 localPort);
        IBindingRuleBuilder WithLocalIPAddress(IPAddress localAddress);

        IBindingRuleBuilder WithNewLocalIPAddress(IPAddress localAddress);

        IBindingRuleBuilder WithLocalIPNetworkPrefix(IPNetworkPrefix localAddressPrefix);

        IBindingRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags);

        BindingRule Build();
    }
}
