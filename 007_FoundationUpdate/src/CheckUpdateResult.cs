/*
 * Possible outcomes of one update check, from a skipped check to a ready file or a blocked update.
 */
namespace Foundation.Update;

internal enum CheckUpdateResult
{
    CheckSkipped,
    NoUpdateInfo,
    UpdateIsOld,
    UpdateFileReady,
    InvalidUpdateFile,
    UpdatePostponed,
    UpdateGuardApplied,
    UnsupportedOs,
    AttemptsExceeded,
}
