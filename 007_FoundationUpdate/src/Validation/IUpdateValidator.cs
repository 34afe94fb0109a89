/*
 * Validates update info against a config asynchronously; the info may be null, and the call is
 * cancellable.
 */
using Foundation.Update.Configuration;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;

namespace Foundation.Update.Validation;

internal interface IUpdateValidator
{
    Task Validate(UpdateConfig config, IUpdateInfo? info, CancellationToken token);
}
