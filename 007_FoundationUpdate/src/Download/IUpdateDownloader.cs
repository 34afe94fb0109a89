/*
 * Downloads the update described by an update info using the given config, cancellable by token.
 */
using Foundation.Update.Configuration;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Update.Download;

internal interface IUpdateDownloader
{
    Task Download(UpdateConfig config, IUpdateInfo update, CancellationToken token);
}
