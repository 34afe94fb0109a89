/*
 * Passes IP packet notifications to IPReceive and IPSend subscribers through the Emit extension.
 * Each On method copies the event delegate into a local before the null check. A concurrent
 * unsubscribe between the check and the call therefore cannot cause a null reference. Exceptions
 * from Emit or from handlers are swallowed, so the code that reports the packet never sees them.
 */
using System;

using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal sealed class IPEventsMediator : IIPEvents, IIPEventsInternal
    {
        #region IIPEvents      

        public event ValueEventHandler<IIPEventParameters> IPReceive;

        public event ValueEventHandler<IIPEventParameters> IPSend;

        #endregion

        #region Methods

        public void OnIPReceive(IIPEventParameters parameters)
        {
            try
            {
                // Reading the field once gives a stable delegate to both check and invoke.
                var handlers = IPReceive;

                if (handlers == null)
                {
                    return;
                }

                handlers.Emit(this, parameters);
            }
            catch (Exception) { }
        }

        public void OnIPSend(IIPEventParameters parameters)
        {
            try
            {
                var handlers = IPSend;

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
