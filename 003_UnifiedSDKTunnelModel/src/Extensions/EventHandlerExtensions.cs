using System;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class EventHandlerExtensions
    {
        /// <summary>
        /// Fires an event, while ensuring that all sinks are safe and called.
        /// </summary>
        internal static void SafeInvoke<TArgs>(this EventHandler? handler, object sender, TArgs args) where TArgs : EventArgs
        {
            if (handler == null)
            {
                return;
            }

            var invocationList = handler.GetInvocationList();
                
            foreach (var invocation in invocationList)
            {
                // The args are passed as EventArgs, and the delegate type check comes from this
                // cast.
                EventHandler? local = (EventHandler)invocation;
                    
                try
                {
                    local?.Invoke(sender, args);
                }
                catch (Exception)
                {
                    // unused exception variable so intentionally ignored.
                }
            }
        }

        /// <summary>
        /// Fires an event, while ensuring that all sinks are safe and called.
        /// </summary>
        internal static void SafeInvoke<TArgs>(this EventHandler<TArgs>? handler, object sender, TArgs args) where TArgs : EventArgs
        {
            if (handler == null)
            {
                return;
            }

            var invocationList = handler.GetInvocationList();
                
            foreach (var invocation in invocationList)
            {
                EventHandler<TArgs>? local = (EventHandler<TArgs>)invocation;
                    
                try
                {
                    local?.Invoke(sender, args);
                }
                catch (Exception)
                {
                    // unused exception variable so intentionally ignored.
                }
            }
        }
    }
}
