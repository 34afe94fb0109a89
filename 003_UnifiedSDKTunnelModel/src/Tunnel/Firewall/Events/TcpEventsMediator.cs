/*
 * Exposes seven TCP notification events and gives the producing code one On method for each.
 * ConnectRequest, Connected and Closed carry ITcpConnectionEventParameters. Receive and Send carry
 * ITcpDataEventParameters. CanReceive and CanSend carry only a connection id. Every On method
 * follows the same pattern: copy the event field into a local, return early when there are no
 * subscribers, otherwise hand the parameters to Emit. Any exception is swallowed, so a failing
 * subscriber never disturbs the caller.
 */
using System;

using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal sealed class TcpEventsMediator : ITcpEvents, ITcpEventsInternal
    {
        #region ITcpEvents

        public event ValueEventHandler<ITcpConnectionEventParameters> ConnectRequest;
        public event ValueEventHandler<ITcpConnectionEventParameters> Connected;
        public event ValueEventHandler<ITcpConnectionEventParameters> Closed;
        public event ValueEventHandler<ITcpDataEventParameters> Receive;
        public event ValueEventHandler<ITcpDataEventParameters> Send;
        public event ValueEventHandler<IConnectionIdEventParameters> CanReceive;
        public event ValueEventHandler<IConnectionIdEventParameters> CanSend;

        #endregion

        #region Methods

        public void OnConnectRequest(ITcpConnectionEventParameters parameters)
        {
            try
            {
                // The event field is copied once so that an unsubscribe on another thread between
                // the null check and Emit cannot leave a null delegate.
                var handlers = ConnectRequest;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnConnected(ITcpConnectionEventParameters parameters)
        {
            try
            {
                // Same snapshot-then-check pattern as OnConnectRequest, applied to the Connected
                // event.
                var handlers = Connected;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnClosed(ITcpConnectionEventParameters parameters)
        {
            try
            {
                // Same snapshot pattern as the other methods; Closed shares the connection
                // parameter type with ConnectRequest and Connected.
                var handlers = Closed;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnReceive(ITcpDataEventParameters parameters)
        {
            try
            {
                // Data events use ITcpDataEventParameters and not the connection parameter type.
                var handlers = Receive;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnSend(ITcpDataEventParameters parameters)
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
                // Readiness events pass only a connection id, wrapped in an
                // IConnectionIdEventParameters.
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
                // Same as OnCanReceive but for the send side; exceptions here are swallowed too.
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
