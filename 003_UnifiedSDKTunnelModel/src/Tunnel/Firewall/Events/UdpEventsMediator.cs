/*
 * Exposes seven UDP notification events and gives the producing code one On method for each.
 * ConnectRequest carries IUdpConnectionEventParameters. Created and Closed carry
 * IUdpSocketEventParameters, so their lifecycle is tied to a socket and not to a connection.
 * Receive and Send carry IUdpDataEventParameters, and CanReceive and CanSend carry only a
 * connection id. Each On method copies the event delegate to a local, returns when there are no
 * subscribers, and otherwise calls Emit. Exceptions from Emit or from handlers are swallowed and
 * never reach the caller.
 */
using System;

using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal sealed class UdpEventsMediator : IUdpEvents, IUdpEventsInternal
    {
        #region IUdpEvents

        public event ValueEventHandler<IUdpConnectionEventParameters> ConnectRequest;
        public event ValueEventHandler<IUdpSocketEventParameters> Created;
        public event ValueEventHandler<IUdpSocketEventParameters> Closed;
        public event ValueEventHandler<IUdpDataEventParameters> Receive;
        public event ValueEventHandler<IUdpDataEventParameters> Send;
        public event ValueEventHandler<IConnectionIdEventParameters> CanReceive;
        public event ValueEventHandler<IConnectionIdEventParameters> CanSend;

        #endregion

        #region Methods

        public void OnConnectRequest(IUdpConnectionEventParameters parameters)
        {
            try
            {
                // The local copy prevents a null reference if the last subscriber detaches between
                // the check and the call.
                var handlers = ConnectRequest;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnCreated(IUdpSocketEventParameters parameters)
        {
            try
            {
                // Socket creation is reported with socket parameters, not connection parameters.
                var handlers = Created;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnClosed(IUdpSocketEventParameters parameters)
        {
            try
            {
                // Closed pairs with Created and uses the same IUdpSocketEventParameters type.
                var handlers = Closed;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnReceive(IUdpDataEventParameters parameters)
        {
            try
            {
                // Same snapshot, null check and Emit pattern, used for received datagrams.
                var handlers = Receive;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnSend(IUdpDataEventParameters parameters)
        {
            try
            {
                var handlers = Send;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnCanReceive(IConnectionIdEventParameters parameters)
        {
            try
            {
                // The readiness notification carries only the connection id.
                var handlers = CanReceive;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnCanSend(IConnectionIdEventParameters parameters)
        {
            try
            {
                // Send-side readiness follows the same pattern as OnCanReceive.
                var handlers = CanSend;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        #endregion
    }
}
