/*
 * Raises ThreadStart and ThreadEnd when the filtering code calls OnThreadStart or OnThreadEnd. An
 * exception from a handler is swallowed, so it stops the remaining handlers in the invocation list
 * but never reaches the caller.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal sealed class FilteringThreadEventsMediator : IFilteringThreadEventsInternal
    {
        #region IFilteringThreadEvents

        public event EventHandler ThreadStart;
        public event EventHandler ThreadEnd;

        #endregion

        #region Methods

        public void OnThreadStart()
        {
            try
            {
                ThreadStart?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception) { }
        }

        public void OnThreadEnd()
        {
            try
            {
                ThreadEnd?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception) { }
        }

        #endregion
    }
}
