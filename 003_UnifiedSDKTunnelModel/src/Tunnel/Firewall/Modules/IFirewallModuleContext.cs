/*
 * Gives a module both rule-builder factories together with the internal event interfaces for the
 * filtering thread, IP, TCP, UDP and DNS. A single context therefore both creates rules and
 * reaches those events.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    internal interface IFirewallModuleContext : IFilteringRuleBuilderFactory, IBindingRuleBuilderFactory
    {
        Events.IFilteringThreadEventsInternal FilteringThreadEvents { get; }

        Events.IIPEventsInternal IPEvents { get; }

        Events.ITcpEventsInternal TcpEvents { get; }

        Events.IUdpEventsInternal UdpEvents { get; }

        Events.IDnsEventsInternal DnsEvents { get; }
    }
}
