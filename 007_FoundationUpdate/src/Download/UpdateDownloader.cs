/*
 * Downloads an update file by trying each URL of the update in order, with a fixed number of tries
 * per URL and a pause after each failed try. A file already at the configured path with the
 * expected size is accepted without downloading or tracking. The transfer itself is handed to the
 * injected file downloader, one DownloaderData per URL, and the tracker is told once before the
 * first try. Cancellation is rethrown at once and skips all remaining tries and URLs.
 */
using Foundation.Annotations;
using Foundation.Common.Extensions;
using Foundation.Common.Threading;
using Foundation.Update.Configuration;
using NLog;
using Foundation.Update.Tracking;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Update.Download
{
	internal class UpdateDownloader : IUpdateDownloader
	{
		private static readonly ILogger Logger;

		private readonly IUpdateFileDownloader _updateFileDownloader;

		private readonly IUpdateTracker _updateTracker;

		public UpdateDownloader([NotNull] IUpdateFileDownloader updateFileDownloader, [NotNull] IUpdateTracker updateTracker)
		{
			Check.NotNull(updateFileDownloader, "updateFileDownloader");
			Check.NotNull(updateTracker, "updateTracker");
			this._updateFileDownloader = updateFileDownloader;
			this._updateTracker = updateTracker;
		}

		public async Task Download([NotNull] UpdateConfig config, [NotNull] IUpdateInfo update, CancellationToken token)
		{
			int maxDownloadUpdateTries = config.MaxDownloadUpdateTries;
			TimeSpan pauseBetweenTries = config.PauseBetweenTries;
			FileInfo fileInfo = new FileInfo(config.UpdateFilePath);
			if (fileInfo.Exists && fileInfo.Length == update.Size)
			{
				UpdateDownloader.Logger.Trace("Update file already exists and has the expected size");
				return;
			}
			_updateTracker.TrackUpdateDownloading(update);
			if (update.Urls.IsNullOrEmpty())
			{
				throw new UpdateException(UpdateError.UpdateConfigEmpty, "No Urls defined in update package");
			}
			for (int urlIndex = 0; urlIndex < update.Urls.Count; urlIndex++)
			{
				DownloaderData data = new DownloaderData(update.Size, update.Version, update.Urls.ElementAt(urlIndex));
				for (int @try = 1; @try <= maxDownloadUpdateTries; @try++)
				{
					try
					{
						UpdateDownloader.Logger.Trace(string.Format("Downloading {0} Attempt {1} of {2}", update, @try, maxDownloadUpdateTries));
						await _updateFileDownloader.Download(data, token).ConfigureAwait(continueOnCapturedContext: false);
						UpdateDownloader.Logger.Trace("Download complete");
						return;
					}
					catch (OperationCanceledException)
					{
						throw;
					}
					catch
					{
						// Only the final try on the last URL rethrows; every other failure goes on
						// to the pause and then the next try or URL. With 2 URLs and 3 tries each,
						// tries 1 to 3 go to the first URL, then 1 to 3 to the second, and the
						// sixth failure rethrows its own exception.
						if (@try >= maxDownloadUpdateTries && urlIndex == update.Urls.Count - 1)
						{
							throw;
						}
					}
					await TaskServices.LongDelay(pauseBetweenTries, token).ConfigureAwait(continueOnCapturedContext: false);
				}
			}
			// Reached only when the inner loop never runs, that is when MaxDownloadUpdateTries is
			// zero or less.
			throw new UpdateException(UpdateError.Unknown, "UpdateDownloadFailed");
		}

		static UpdateDownloader()
		{
			Logger = LogManager.GetCurrentClassLogger();
		}
	}
}
