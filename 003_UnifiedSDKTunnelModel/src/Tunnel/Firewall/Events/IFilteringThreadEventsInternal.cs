/*
 * Pairs with IFilteringThreadEvents, with one On method for each of its two events.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IFilteringThreadEventsInternal
    {
        void OnThreadStart();
        void OnThreadEnd();
    }
}
