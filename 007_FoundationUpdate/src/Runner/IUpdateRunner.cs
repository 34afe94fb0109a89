/*
 * Attempts to run an update, returning a boolean outcome, cancellable by token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Update.Runner;

internal interface IUpdateRunner
{
    Task<bool> TryRunUpdate(CancellationToken token);
}
