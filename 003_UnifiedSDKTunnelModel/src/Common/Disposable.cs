/*
 * Builds IDisposable objects from callbacks and from groups of other disposables, so cleanup can
 * be returned as a value and run with one Dispose call. The action-based wrappers call their
 * callback, with any arguments fixed at creation, on every Dispose. The combining overloads choose
 * between a shared no-op, a single wrapper and a wrapper that disposes every member. The
 * CreateFactory overloads return functions that run setup each time they are called and hand back
 * the matching cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Factory methods for <see cref="IDisposable"/> helpers.
/// </summary>
internal static class Disposable
{
    /// <summary>
    /// Does nothing; it is exposed through Empty, so every caller gets the same instance.
    /// </summary>
    private sealed class DisposableEmpty : IDisposable
    {
        public void Dispose()
        {
        }
    }

    private sealed class ActionBasedDisposable : IDisposable
    {
        internal ActionBasedDisposable(Action finalizer)
        {
            Finalizer = finalizer;
        }

        private Action Finalizer { get; }

        public void Dispose()
        {
            // Nothing guards against repeat calls, so each Dispose runs the finalizer again.
            Finalizer?.Invoke();
        }
    }

    private sealed class MultiCastDisposable : IDisposable
    {
        internal MultiCastDisposable(IEnumerable<IDisposable> disposables)
        {
            // The sequence is stored as given and is enumerated only when Dispose runs, once per
            // call.
            Disposables = disposables;
        }

        private IEnumerable<IDisposable> Disposables { get; }

        public void Dispose()
        {
            List<Exception>? exceptions = null;

            // Disposes members in enumeration order and skips null members. A member that throws
            // does not stop the rest.
            foreach (IDisposable disposable in Disposables)
            {
                try
                {
                    disposable?.Dispose();
                }
                catch (Exception ex)
                {
                    (exceptions ??= new()).Add(ex);
                }
            }

            if (exceptions is { Count: > 0 })
            {
                // All collected failures are thrown together, after every member has been tried.
                throw new AggregateException(exceptions);
            }
        }
    }

    private sealed class ActionBasedDisposable<T1> : IDisposable
    {
        internal ActionBasedDisposable(Action<T1> action, T1 arg1)
        {
            Action = action;
            // The arguments are fixed when the wrapper is created and passed to the callback on
            // each Dispose.
            Arg1 = arg1;
        }

        private Action<T1> Action { get; }
        private T1 Arg1 { get; }

        public void Dispose()
        {
            Action?.Invoke(Arg1);
        }
    }

    private sealed class ActionBasedDisposable<T1, T2> : IDisposable
    {
        internal ActionBasedDisposable(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            Action = action;
            Arg1 = arg1;
            Arg2 = arg2;
        }

        private Action<T1, T2> Action { get; }
        private T1 Arg1 { get; }
        private T2 Arg2 { get; }

        public void Dispose()
        {
            Action?.Invoke(Arg1, Arg2);
        }
    }

    private sealed class ActionBasedDisposable<T1, T2, T3> : IDisposable
    {
        internal ActionBasedDisposable(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            Action = action;
            Arg1 = arg1;
            Arg2 = arg2;
            Arg3 = arg3;
        }

        private Action<T1, T2, T3> Action { get; }
        private T1 Arg1 { get; }
        private T2 Arg2 { get; }

        private T3 Arg3 { get; }

        public void Dispose()
        {
            Action?.Invoke(Arg1, Arg2, Arg3);
        }
    }

    internal static IDisposable Empty { get; } = new DisposableEmpty();

    internal static bool TryDispose<T>(this T obj)
    {
        // Returns false for anything that is not IDisposable, including null, because a null
        // reference never matches a type pattern.
        if (obj is not IDisposable disposable)
        {
            return false;
        }

        disposable.Dispose();
        return true;
    }

    internal static Func<IDisposable> CreateFactory(Func<Action> finalizerFactory)
    {
        // With no initializer factory, the returned function only builds the cleanup.
        return CreateFactory(default(Func<Action>), finalizerFactory);
    }

    internal static Func<IDisposable> CreateFactory(Func<Action>? initializerFactory, Func<Action> finalizerFactory)
    {
        return () =>
        {
            // Both factories are called again on every call of the returned function, so each
            // disposable gets a fresh initializer and finalizer. The initializer runs before the
            // finalizer is even requested.
            Action? initializer = initializerFactory?.Invoke();
            initializer?.Invoke();
            return new ActionBasedDisposable(finalizerFactory.Invoke());
        };
    }

    internal static Func<IDisposable> CreateFactory(Action? initializer, Action finalizer)
    {
        return () =>
        {
            // Unlike the factory-based overload, the same initializer and finalizer are reused for
            // every disposable that this function returns.
            initializer?.Invoke();
            return new ActionBasedDisposable(finalizer);
        };
    }

    internal static IDisposable Create(Action finalizer)
    {
        return new ActionBasedDisposable(finalizer);
    }

    internal static IDisposable Create<T1>(Action<T1> finalizer, T1 arg1)
    {
        return new ActionBasedDisposable<T1>(finalizer, arg1);
    }

    internal static IDisposable Create<T1, T2>(Action<T1, T2> finalizer, T1 arg1, T2 arg2)
    {
        return new ActionBasedDisposable<T1, T2>(finalizer, arg1, arg2);
    }

    internal static IDisposable Create<T1, T2, T3>(Action<T1, T2, T3> finalizer, T1 arg1, T2 arg2, T3 arg3)
    {
        return new ActionBasedDisposable<T1, T2, T3>(finalizer, arg1, arg2, arg3);
    }

    /// <summary>
    /// Combines the given disposables into a single one.
    /// </summary>
    /// <param name="disposables"></param>
    /// <returns></returns>
    internal static IDisposable Create(params IDisposable[] disposables)
    {
        // An array is an ICollection, so this goes straight to the count-based overload.
        return Create((ICollection<IDisposable>)disposables);
    }

    /// <summary>
    /// Combines the given disposables into a single one.
    /// </summary>
    /// <param name="disposables"></param>
    /// <returns></returns>
    internal static IDisposable Create(ICollection<IDisposable> disposables)
    {
        // Zero members give the shared Empty. One member is wrapped by binding its Dispose method
        // now, so that member is fixed at this call. Two or more go to the multicast wrapper,
        // which keeps the collection itself and so sees later changes to it.
        return disposables.Count switch
        {
            0 => Empty,
            1 => new ActionBasedDisposable(disposables.First().Dispose),
            _ => new MultiCastDisposable(disposables)
        };
    }

    /// <summary>
    /// Combines the given disposables into a single one.
    /// </summary>
    /// <param name="disposables"></param>
    /// <returns></returns>
    internal static IDisposable Create(IEnumerable<IDisposable> disposables)
    {
        // Collections are routed to the count-based overload. Any other sequence is wrapped
        // without being enumerated, so its members are produced only when Dispose runs.
        return disposables switch
        {
            ICollection<IDisposable> collection => Create(collection),
            _                                   => new MultiCastDisposable(disposables),
        };
    }

    /// <summary>
    /// Combines the given disposables into a single one.
    /// </summary>
    /// <param name="disposables"></param>
    /// <returns></returns>
    internal static IDisposable ToDisposable(this IEnumerable<IDisposable> disposables)
    {
        return Create(disposables);
    }

    internal static IDisposable CreateEmpty()
    {
        return Empty;
    }
}
