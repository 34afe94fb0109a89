/*
 * Reports update events and errors, such as exceeded attempts or an unsupported OS; version and
 * info arguments may be null.
 */
using System;

namespace Foundation.Update.Tracking;

internal interface IUpdateTracker
{
    void TrackUnsupportedOs();

    void TrackExceededInstallAttempts(Version? updateVersion);

    void TrackExceededDownloadAttempts(Version? updateVersion);

    void TrackUpdateDownloading(IUpdateInfo? updateInfo);

    void TrackUpdateError(Exception exception);
}
