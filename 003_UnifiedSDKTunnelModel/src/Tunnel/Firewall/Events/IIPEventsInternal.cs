/*
 * Pairs with IIPEvents, with one On method for the receive event and one for the send event.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal interface IIPEventsInternal
    {
        void OnIPReceive(IIPEventParameters parameters);
        void OnIPSend(IIPEventParameters parameters);
    }
}
