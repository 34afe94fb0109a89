/*
 * Declares a public asynchronous contract to report an ExceptionDto with a fatal flag, file
 * attachments and properties; the task yields a bool.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Foundation.Sentry.Model;

namespace Foundation.Sentry
{
    public interface ISentryTracker
    {
        Task<bool> TrackErrorAsync(ExceptionDto exception, bool fatal, IEnumerable<IFileInfo> attachments, IReadOnlyDictionary<string, object> properties);
    }
}
