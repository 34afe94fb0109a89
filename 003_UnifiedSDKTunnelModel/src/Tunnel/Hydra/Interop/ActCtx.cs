using System;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Interop
{
    /// <summary>
    /// Invokes a set of operations in this activation context.
    /// </summary>
    internal sealed class ActCtx : IDisposable
    {
        /// <summary>
        /// Each instance holds the cookie from one activation. Dispose pops that activation, so
        /// scopes must be disposed in the reverse order of their activation.
        /// </summary>
        private sealed class ScopedActivation : IDisposable
        {
            public ScopedActivation(UIntPtr cookie)
            {
                Cookie = cookie;
            }

            private UIntPtr Cookie { get; }

            /// <summary>
            /// Deactivates the activation context and releases the resources used to track activation state.
            /// </summary>
            public void Dispose()
            {
                SafeActCtx.Deactivate(Cookie);
            }
        }

        /// <summary>
        /// SafeActCtx is used to wrap the HANDLE of a specific activation context.
        /// </summary>
        private readonly SafeActCtx safeActCtx;

        /// <summary>
        /// Creates an activation context from the specified manifest.
        /// </summary>
        internal ActCtx(string manifest)
        {
            safeActCtx = SafeActCtx.Create(manifest);
        }

        /// <summary>
        /// Activates the specified activation context. It does this by pushing the specified activation context to the top of the activation stack. 
        /// This is referred to as "activating" the context. Activation is not permanent and must be undone with Dispose().
        /// </summary>
        /// <returns> an object with a Dispose method that "undoes" the activation.</returns>
        public IDisposable Activate()
        {
            // Activation is tied to the calling thread, so the returned scope should be disposed
            // on the same thread.
            return new ScopedActivation(safeActCtx.Activate());
        }

        /// <summary>
        /// Release the activation context handle
        /// </summary>
        public void Dispose()
        {
            // Disposing the context does not undo activations that are still active; dispose their
            // scopes first.
            safeActCtx.Dispose();
        }
    }
}
