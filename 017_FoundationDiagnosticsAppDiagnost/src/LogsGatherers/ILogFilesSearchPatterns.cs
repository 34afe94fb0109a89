namespace Foundation.Diagnostics.LogsGatherers
{
    /// <summary>
    /// The search patterns of the log files a diagnostic report gathers.
    /// </summary>
    public interface ILogFilesSearchPatterns
    {
    }
}
