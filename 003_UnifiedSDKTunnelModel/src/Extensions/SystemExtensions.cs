/*
 * Helpers for raising ValueEventArgs events and for reading the port of a web URI. Emit raises an
 * event directly, so an exception from one subscriber stops the remaining ones and reaches the
 * caller. SafeEmit calls each subscriber separately, logs any failure when a logger is given, and
 * continues. A null handler means there are no subscribers, and both methods then do nothing.
 */
using System;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class SystemExtensions
    {
        internal static void Emit<T>(this EventHandler<ValueEventArgs<T>> handler, object sender, T value)
        {
            // A single ValueEventArgs is built and passed to every subscriber.
            handler?.Invoke(sender, new ValueEventArgs<T>(value));
        }

        internal static void Emit<T>(this ValueEventHandler<T> handler, object sender, T value)
        {
            handler?.Invoke(sender, new ValueEventArgs<T>(value));
        }

        internal static void SafeEmit<TData>(this EventHandler<ValueEventArgs<TData>> handler, object sender, TData data, ILogger logger = null)
        {
            if (handler == null)
            {
                return;
            }

            var args = new ValueEventArgs<TData>(data);
            // The invocation list is taken once, so subscribers added or removed while the event
            // is raised do not change this round.
            var invokationsList = handler.GetInvocationList();
            foreach (var methodInfo in invokationsList)
            {
                var subscriber = (EventHandler<ValueEventArgs<TData>>)methodInfo;
                // Any exception from a subscriber is caught here, so the subscribers after it
                // are still called.
                try
                {
                    subscriber.Invoke(sender, args);
                }
                catch (Exception ex)
                {
                    // Logs the root cause returned by GetBaseException rather than any exception
                    // wrapping it.
                    logger?.LogError(ex.GetBaseException(), $"SafeEmit(ValueEventHandler<{typeof(TData).FullName}>, {sender}, {data})");
                }
            }
        }

        internal static void SafeEmit<TData>(this ValueEventHandler<TData> handler, object sender, TData data, ILogger logger = null)
        {
            if (handler == null)
            {
                return;
            }

            var args = new ValueEventArgs<TData>(data);
            var invokationsList = handler.GetInvocationList();
            foreach (var methodInfo in invokationsList)
            {
                var subscriber = (ValueEventHandler<TData>)methodInfo;
                // Same per-subscriber isolation as the EventHandler overload above, applied to
                // ValueEventHandler delegates.
                try
                {
                    subscriber.Invoke(sender, args);
                }
                catch (Exception ex)
                {
                    logger?.LogError(ex.GetBaseException(), $"SafeEmit(ValueEventHandler<{typeof(TData).FullName}>, {sender}, {data})");
                }
            }
        }

        internal static int GetPort(this Uri uri)
        {
            // Uri.Port is the URI's own port, or the scheme's default (443, 80) where it has none.
            return uri.Scheme switch
            {
                "https" or "http" => uri.Port,
                _ => throw new InvalidOperationException("Unexpected uri scheme: " + uri.Scheme),
            };
        }
    }
}
