namespace Foundation.Diagnostics.LogsGatherers.Patterns
{
    /// <summary>
    /// Search patterns that cover the log files of all versions.
    /// </summary>
    public sealed class AllVersionsLogFilesSearchPatterns : ILogFilesSearchPatterns
    {
    }
}
