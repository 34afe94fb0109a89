/*
 * Decides whether an update should be held back because the installation or the last update
 * happened too recently. ShouldPostpone reads the UTC clock once and hands that instant to two
 * checks, postponing if either quiet period is still open. Each check adds an abstinence span from
 * the update info to a timestamp from the injected installation info.
 */
using System;
using System.Globalization;
using Foundation.Annotations;
using Foundation.Common;
using NLog;

namespace Foundation.Update
{
    internal sealed class UpdatePostponer : IUpdatePostponer
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly IInstallationInfo _installationInfo;

        public UpdatePostponer(IInstallationInfo installationInfo)
        {
            Check.NotNull(installationInfo, nameof(installationInfo));
            _installationInfo = installationInfo;
        }

        public bool ShouldPostpone(IUpdateInfo updateInfo)
        {
            Check.NotNull(updateInfo, nameof(updateInfo));
            var now = DateTimeOffset.UtcNow;
            return IsInstallTimeAbstinenceActive(updateInfo, now) ||
                   IsUpdateTimeAbstinenceActive(updateInfo, now);
        }

        private bool IsInstallTimeAbstinenceActive(IUpdateInfo updateInfo, DateTimeOffset now)
        {
            // A zero span switches this check off.
            if (updateInfo.InstallTimeAbstinence == TimeSpan.Zero) return false;
            // A timestamp at or before the Unix epoch counts as never installed, so nothing is
            // postponed.
            if (_installationInfo.InstallationTime <= Chrono.UnixEpochOffsetUtc) return false;
            // The window ends exactly at installation time plus span. With an installation at
            // 10:00 and a 2-hour span, it is active at 11:30 and over at 12:00.
            if (_installationInfo.InstallationTime + updateInfo.InstallTimeAbstinence <= now) return false;
            Log.Trace(CultureInfo.InvariantCulture, "Abstinence after installation at {0} enabled for {1}",
                _installationInfo.InstallationTime, updateInfo.InstallTimeAbstinence);
            return true;
        }

        private bool IsUpdateTimeAbstinenceActive(IUpdateInfo updateInfo, DateTimeOffset now)
        {
            // Same rules as the installation check, measured from the last update time instead.
            if (updateInfo.UpdateTimeAbstinence == TimeSpan.Zero) return false;
            if (_installationInfo.LastUpdateTime <= Chrono.UnixEpochOffsetUtc) return false;
            if (_installationInfo.LastUpdateTime + updateInfo.UpdateTimeAbstinence <= now) return false;
            Log.Trace(CultureInfo.InvariantCulture, "Abstinence after last update at {0} enabled for {1}",
                _installationInfo.LastUpdateTime, updateInfo.UpdateTimeAbstinence);
            return true;
        }
    }
}
