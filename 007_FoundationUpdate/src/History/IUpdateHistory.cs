/*
 * Counts install and download attempts per config and update version, which may be null, and
 * reports when either kind is over its limit.
 */
using System;
using Foundation.Update.Configuration;

namespace Foundation.Update.History;

internal interface IUpdateHistory
{
    bool AddInstallAttempt(UpdateConfig config, Version? updateVersion);

    bool AddDownloadAttempt(UpdateConfig config, Version? updateVersion);

    bool IsInstallAttemptsExceeded(UpdateConfig config, Version? updateVersion);

    bool IsDownloadAttemptsExceeded(UpdateConfig config, Version? updateVersion);
}
