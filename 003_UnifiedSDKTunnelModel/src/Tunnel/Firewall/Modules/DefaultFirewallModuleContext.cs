/*
 * Groups the firewall's event sources (filtering thread, IP, TCP, UDP and DNS) with two rule
 * builder factories into one context for modules. The class also implements both factory
 * interfaces by forwarding each call to the matching injected factory, so a module can create
 * rules through the context alone. The constructor stores its arguments, and every property is
 * read-only afterwards.
 */
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;

internal sealed class DefaultFirewallModuleContext : IFirewallModuleContext, IFilteringRuleBuilderFactory, IBindingRuleBuilderFactory
{
	/// <summary>
	/// Arguments are not checked for null; a null factory shows up only as a NullReferenceException
	/// when its Create method is first called.
	/// </summary>
	public DefaultFirewallModuleContext(IFilteringThreadEventsInternal filteringThreadEvents, IIPEventsInternal ipEvents, ITcpEventsInternal tcpEvents, IUdpEventsInternal udpEvents, IDnsEventsInternal dnsEvents, IFilteringRuleBuilderFactory filteringRuleBuilderFactory, IBindingRuleBuilderFactory bindingRuleBuilderFactory)
	{
		FilteringThreadEvents = filteringThreadEvents;
		IPEvents = ipEvents;
		TcpEvents = tcpEvents;
		UdpEvents = udpEvents;
		DnsEvents = dnsEvents;
		FilteringRuleBuilderFactory = filteringRuleBuilderFactory;
		BindingRuleBuilderFactory = bindingRuleBuilderFactory;
	}

	public IFilteringThreadEventsInternal FilteringThreadEvents { get; }
	public IIPEventsInternal IPEvents { get; }
	public ITcpEventsInternal TcpEvents { get; }
	public IUdpEventsInternal UdpEvents { get; }
	public IDnsEventsInternal DnsEvents { get; }
	internal IFilteringRuleBuilderFactory FilteringRuleBuilderFactory { get; }
	internal IBindingRuleBuilderFactory BindingRuleBuilderFactory { get; }


	#region BuildingRules

	/// <summary>
	/// The builder type returned depends on the injected factory, for example a BindingRuleBuilder
	/// from DefaultRuleBuilderFactory.
	/// </summary>
	public IBindingRuleBuilder CreateBindingRule(string source)
	{
		return BindingRuleBuilderFactory.CreateBindingRule(source);
	}

	public IFilteringRuleBuilder CreateFilteringRule(string source, string description)
	{
		return FilteringRuleBuilderFactory.CreateFilteringRule(source, description);
	}

	#endregion
}
