/*
 * Holds every operation behind one process-wide gate: ExecuteAsync waits until AllowOperations
 * completes a shared TaskCompletionSource, then runs the subclass's ExecuteAsyncCore and calls the
 * caller's callback with its state whether or not that work throws.
 */
namespace Foundation.Installer.Common.OperationQueue
{
    using System;
    using System.Threading.Tasks;
    using Foundation.Annotations;
    using Void = Foundation.Common.Threading.Void;

    public abstract class BaseOperation : IOperation
    {
        #region Static Fields

        /// <summary>
        /// Shared by all subclasses and completed at most once, so repeat AllowOperations calls do
        /// nothing; waiting operations resume asynchronously rather than on the caller's thread.
        /// </summary>
        [NotNull]
        private static readonly TaskCompletionSource<Void> IsAllowed =
            new TaskCompletionSource<Void>(TaskCreationOptions.RunContinuationsAsynchronously);

        #endregion

        #region Methods

        internal static Task AllowOperations()
        {
            IsAllowed.TrySetResult(default);
            return Task.CompletedTask;
        }

        private static async Task WaitAllowance()
        {
            await IsAllowed.Task.ConfigureAwait(false);
        }

        public async Task ExecuteAsync<TState>(
            [NotNull] Func<TState, Task> onComplete,
            TState state)
        {
            Foundation.Annotations.Check.NotNull(onComplete, nameof(onComplete));

            await WaitAllowance().ConfigureAwait(false);

            try
            {
                await ExecuteAsyncCore().ConfigureAwait(false);
            }
            finally
            {
                // Runs even when ExecuteAsyncCore throws; that exception then propagates unless
                // the callback itself throws.
                await onComplete(state).ConfigureAwait(false);
            }
        }

        [NotNull]
        protected abstract Task ExecuteAsyncCore();

        #endregion
    }
}
