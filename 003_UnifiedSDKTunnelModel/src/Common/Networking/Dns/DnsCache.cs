using Backend.UserApi.Model.Network;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

/// <summary>
///     Async DNS cache only uses the CreationTime and smart updates the entry in an async
///     task to provide faster DNS replies as actual DNS requests can take 7 seconds with timeouts.
///     This would occur in many places where the application blocks on receiving a DNS reply
///     from the Gateway Access Point per connection.
/// </summary>
internal sealed class DnsCache
{
    private static readonly TimeSpan ExpirationTime = TimeSpan.FromHours(2);

    internal DnsCache(string domain)
    {
        Domain = domain;
    }

    internal string Domain { get; }
    internal HostEntry Entry { get; private set; }
    internal DateTime CreationTime { get; private set; } = DateTime.UtcNow;

    /// <summary>
    /// Age is counted from the last SetEntry, or from construction if no entry has been set yet. An
    /// age over two hours counts as expired.
    /// </summary>
    internal bool IsExpired => DateTime.UtcNow - CreationTime > ExpirationTime;

    internal Task? Task { get; private set; }

    /// <summary>
    /// A refresh counts as running while a task is held. StopRetry and SetEntry both clear it.
    /// </summary>
    internal bool IsUpdating => Task != null;

    internal int RetryCount { get; set; }

    internal void StopRetry()
    {
        Task = null;
        RetryCount = 0;
    }

    internal void Retry(Task task)
    {
        RetryCount++;
        Task = task;
    }

    /// <summary>
    /// Storing an entry clears the retry count and the pending task and restarts the two-hour age.
    /// </summary>
    internal void SetEntry(HostEntry entry)
    {
        Entry = entry;
        RetryCount = 0;
        Task = null;
        CreationTime = DateTime.UtcNow;
    }
}
