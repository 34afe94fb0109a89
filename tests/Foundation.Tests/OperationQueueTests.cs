/*
 * Checks that BaseOperation.ExecuteAsync holds each operation back until
 * OperationExtensions.AllowOperations is awaited, then runs its core. The completion callback
 * receives the given name both when the core succeeds and when it fails, and a failure still
 * reaches the caller who awaits the run.
 */
using Foundation.Installer.Common.OperationQueue;
using Xunit;

namespace Foundation.Tests;

public class OperationQueueTests
{
    [Fact]
    public async Task OperationsWaitForAllowanceThenRunAndAlwaysReportCompletion()
    {
        var completed = new List<string>();
        // The lock guards the list in case the two callbacks run on different threads.
        Func<string, Task> onComplete = name => { lock (completed) completed.Add(name); return Task.CompletedTask; };
        var succeeding = new RecordingOperation(null);
        var failing = new RecordingOperation(new InvalidOperationException());

        var succeedingRun = succeeding.ExecuteAsync(onComplete, "succeeding");
        var failingRun = failing.ExecuteAsync(onComplete, "failing");
        // Both runs have started but are still waiting for the allowance, so neither core has run
        // and no completion has been reported.
        Assert.False(succeeding.Ran || failing.Ran);
        Assert.Empty(completed);

        await OperationExtensions.AllowOperations();
        await succeedingRun;
        await Assert.ThrowsAsync<InvalidOperationException>(() => failingRun);

        Assert.True(succeeding.Ran && failing.Ran);
        // The names are sorted, because the order in which the two completions arrive is not
        // fixed.
        Assert.Equal(new[] { "failing", "succeeding" }, completed.Order());
    }

    private sealed class RecordingOperation(Exception? failure) : BaseOperation
    {
        public bool Ran { get; private set; }

        protected override Task ExecuteAsyncCore()
        {
            Ran = true;
            return failure is null ? Task.CompletedTask : Task.FromException(failure);
        }
    }
}
