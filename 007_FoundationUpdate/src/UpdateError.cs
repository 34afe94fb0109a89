/*
 * Public error codes for update failures.
 */
namespace Foundation.Update;

public enum UpdateError
{
    None,
    Unknown,
    NoUpdateInfo,
    NoUpdateFile,
    /// <summary>
    /// Update file validation failures use 100 to 104, while the other codes keep values 0 to 6, so
    /// declaration order differs from numeric order.
    /// </summary>
    InvalidUpdateFileSize = 100,
    InvalidUpdateFileHash = 101,
    InvalidUpdateFileSignature = 102,
    InvalidUpdateFileProcess = 103,
    InvalidUpdateFileExitCode = 104,
    InvalidUpdateDirectory = 4,
    UpdateConfigEmpty = 5,
    InstallationAttemptsExceeded = 6,
}
