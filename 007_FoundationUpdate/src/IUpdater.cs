/*
 * Runs update checks once or repeatedly at an interval, runs critical checks, and raises
 * UpdateFileReady.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Update;

internal interface IUpdater
{
    event EventHandler UpdateFileReady;

    Task RunIntervalChecking(bool once, TimeSpan interval, CancellationToken token);

    Task CheckForCriticalUpdate(CancellationToken token);

    Task Initialize();
}
