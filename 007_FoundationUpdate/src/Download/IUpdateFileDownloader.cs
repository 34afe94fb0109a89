/*
 * Fetches an update file from prepared downloader data, with cancellation, and deletes the stored
 * update file on request.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Update.Download;

internal interface IUpdateFileDownloader
{
    Task Download(DownloaderData downloaderData, CancellationToken token);

    Task DeleteUpdateFile();
}
