/*
 * Coordinates update checks and update runs through one task queue and three queues derived from
 * it. Checks use a queue made by CreateCancelPrevious; critical checks use a throttleable queue
 * with a one-minute interval, and update runs use one with a thirty-minute interval. Initialize
 * subscribes to the updater's file-ready event, config changes and every trigger, queues the
 * updater's own initialization, then queues a critical check and an interval check. A config
 * change queues a new check. A ready file or a trigger goes through Update, which may queue the
 * update runner and always queues another check. Dispose unsubscribes everything and disposes the
 * shared queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Threading;
using Foundation.Update.Configuration;
using Foundation.Update.Runner;

namespace Foundation.Update
{
    internal sealed class UpdateService : IUpdateService, IDisposable, IAsyncDisposable
    {
        private readonly IUpdater _updater;
        private readonly IUpdateConfigProvider _updateConfigProvider;
        private readonly IEnumerable<IUpdateRunnerGuard> _updateRunnerGuards;
        private readonly IEnumerable<IUpdateRunnerTrigger> _updateRunnerTriggers;
        private readonly IUpdateCheckConfigProvider _updateCheckConfigProvider;
        private readonly IUpdateRunner _updateRunner;

        private readonly TaskQueue _queue;
        private readonly ITaskQueue _checkQueue;
        private readonly ITaskQueue _updateQueue;
        private readonly ITaskQueue _retryQueue;


        public UpdateService(
            IUpdater updater,
            IUpdateRunner updateRunner,
            IUpdateConfigProvider updateConfigProvider,
            IEnumerable<IUpdateRunnerGuard> updateRunnerGuards,
            IEnumerable<IUpdateRunnerTrigger> updateRunnerTriggers,
            IUpdateCheckConfigProvider updateCheckConfigProvider)
        {
            Check.NotNull(updater, nameof( updater ));
            Check.NotNull(updateRunner, nameof( updateRunner ));
            Check.NotNull(updateConfigProvider, nameof( updateConfigProvider ));
            Check.NotNull(updateRunnerGuards, nameof( updateRunnerGuards ));
            Check.NotNull(updateRunnerTriggers, nameof( updateRunnerTriggers ));
            Check.NotNull(updateCheckConfigProvider, nameof( updateCheckConfigProvider ));

            _updater = updater;
            _updateRunner = updateRunner;
            _updateConfigProvider = updateConfigProvider;
            _updateRunnerGuards = updateRunnerGuards;
            _updateRunnerTriggers = updateRunnerTriggers;
            _updateCheckConfigProvider = updateCheckConfigProvider;

            // All three derived queues come from this one, and only this one is disposed in
            // Dispose and DisposeAsync.
            _queue = new TaskQueue();
            _checkQueue = _queue.CreateCancelPrevious();
            _updateQueue = _queue.CreateThrottleable( TimeSpan.FromMinutes( 1 ) );
            _retryQueue = _queue.CreateThrottleable( TimeSpan.FromMinutes( 30 ) );
        }

        public void Initialize()
        {
            _updater.UpdateFileReady += OnUpdateFileReady;
            _updateConfigProvider.ConfigChanged += OnConfigChanged;

            foreach (var trigger in _updateRunnerTriggers)
                trigger.UpdateTriggered += OnUpdateTriggered;

            // Queued on the parent queue before CheckForCriticalUpdate, so the updater's
            // initialization is enqueued ahead of the first checks.
            _queue.Enqueue( _updater.Initialize );

            CheckForCriticalUpdate();
        }

        public void Dispose()
        {
            _updater.UpdateFileReady -= OnUpdateFileReady;
            _updateConfigProvider.ConfigChanged -= OnConfigChanged;

            foreach (var trigger in _updateRunnerTriggers)
                trigger.UpdateTriggered -= OnUpdateTriggered;

            _queue.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            await _queue.DisposeAsync().ConfigureAwait(false);
            // Handlers are unsubscribed only after the queue's asynchronous disposal has
            // completed.
            Dispose();
        }

        /// <summary>
        /// Public, and also called from Initialize; each call queues both a critical check and a
        /// fresh interval check.
        /// </summary>
        public void CheckForCriticalUpdate()
        {
            _updateQueue.Enqueue( _updater.CheckForCriticalUpdate );
            _checkQueue.Enqueue( CheckForUpdateAsync );
        }

        private void OnConfigChanged(object sender, EventArgs e)
        {
            _checkQueue.Enqueue( CheckForUpdateAsync );
        }

        private void OnUpdateTriggered(object sender, EventArgs e)
        {
            Update();
        }

        private void OnUpdateFileReady(object sender, EventArgs e)
        {
            Update();
        }

        private async Task CheckForUpdateAsync(CancellationToken token)
        {
            var updateConfig = await _updateConfigProvider.GetConfig(token).ConfigureAwait( false );
            // The check settings are derived from the config just fetched, so a ConfigChanged
            // event leads to a check using the new CheckOnce and Interval values.
            var updateCheckConfig = _updateCheckConfigProvider.GetConfig( updateConfig );

            // The token from the check queue is passed through, so cancelling that token ends the
            // interval checking.
            await _updater.RunIntervalChecking( updateCheckConfig.CheckOnce, updateCheckConfig.Interval, token )
                .ConfigureAwait( false );
        }

        private void Update()
        {
            // All returns true for an empty guard list, so with no guards registered the update
            // run is always queued; any single guard returning false skips it.
            if (_updateRunnerGuards.All( guard => guard.CanUpdate() ))
                _retryQueue.Enqueue<bool>( _updateRunner.TryRunUpdate );

            // Runs whether or not the guards allowed the update, so checking resumes after every
            // trigger or ready file.
            _checkQueue.Enqueue( CheckForUpdateAsync );
        }
    }
}
